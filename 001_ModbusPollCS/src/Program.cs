/*
 * Entry point that installs a logger that discards output, then runs the main scan form until it
 * closes. Setting Log.Logger comes first because every later log call goes through it. The two
 * private helpers are not called from Main.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Modbus_Poll_CS.Logger;

namespace Modbus_Poll_CS;

static class Program
{
    /// <summary>
    ///  The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main()
    {
        Logger.Log.Logger = EmptyLogger.Instance;
        Logger.Log.Logger.LogInfo("Приложение запущено");

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        // Run blocks until the main form closes, so the exit message is written only after the
        // window is gone.
        Application.Run(new MBScanForm());
        Logger.Log.Logger.LogInfo("Выход из приложения.");
    }

    static StreamWriter GetLogWriter(string name)
    {
        var fileName = name;
        // Up to ten names are tried: name.log, then name_0.log through name_8.log. Each failure
        // moves to the next suffix, and if all ten fail an exception is thrown.
        for (int i = 0; i < 10; i++)
        {
            try
            {
                return new StreamWriter(fileName + ".log", true);
            }
            catch (IOException)
            {
                // File cannot be opened (probably already opened)
                // Trying to get another file name

                fileName = $"{name}_{i}";
            }
        }
        
        throw new Exception("Failed to create logger writer");
    }
    
    static void EnsureDirectoryExists(string filePath)
    {
        var fileInfo = new FileInfo(filePath);
        if (!fileInfo.Directory.Exists)
        {
            Directory.CreateDirectory(fileInfo.DirectoryName);
        }
    }
}
