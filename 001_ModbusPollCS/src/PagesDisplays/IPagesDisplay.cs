/*
 * Paged view over register addresses: navigation methods move the page index, then Display redraws
 * and Update or Compare fill the shown slots.
 */
using System.Collections.Generic;

namespace Modbus_Poll_CS.PagesDisplays {
    internal interface IPagesDisplay {
        IEnumerable<int> Addresses { get; }
        void Switch();
        void NextPage();
        void PrevPage();
        void SelectPage(int pageIndex);
        void SelectPageByRegister(int index);
        bool Display();
        void Compare(MBScanFileInfo info);
        void Update(Dictionary<int, int> data);
    }
}
