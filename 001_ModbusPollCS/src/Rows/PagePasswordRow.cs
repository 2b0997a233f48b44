/*
 * Row whose register is shown through PasswordDisplay; everything else comes from PageRegisterRow.
 */
using MBView;

namespace Modbus_Poll_CS.Rows {
    class PagePasswordRow : PageRegisterRow {
        public PagePasswordRow(RegisterInfo info) : base(info) {}

        public override IDisplayMode GetDisplayMode() {
            return new PasswordDisplay(_info);
        }
    }
}
