/*
 * Loads a scan file's configuration and builds one display row per register, choosing a bit,
 * password or plain register row from the register's flags.
 */
using System.Collections.Generic;
using LinqExtensions;
using MBView;
using Modbus_Poll_CS.Rows;
namespace Modbus_Poll_CS
{
    class MBScanFileInfo : FileConfig
    {
        public Dictionary<int, IRowDisplay> RegisterRows { get; set; } = new Dictionary<int, IRowDisplay>();
        public static MBScanFileInfo FromFile(string path)
        {
            var fileInfo = FileConfig.FromFile<MBScanFileInfo>(path);
            foreach (var (_, info) in fileInfo.Registers)
            {
                IRowDisplay row;
                if (info.Address.IsBit)
                {
                    row = new PageBitRow(info);
                }
                else if (info.IsPassword)
                {
                    row = new PagePasswordRow(info);
                }
                else
                {
                    row = new PageRegisterRow(info);
                }
                // Rows are keyed by address, so a repeated address makes Add throw; hidden
                // registers get the shared EmptyRow.Row instead of the row just built.
                fileInfo.RegisterRows.Add(info.Address.address, info.Hidden ? EmptyRow.Row : row);
            }
            return fileInfo;
        }
    }
}
