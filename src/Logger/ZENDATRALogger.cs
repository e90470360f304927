/*
 * Appends timestamped messages to a text file under App_Data, but only when the logger was created
 * with debug output enabled. The constructor resolves the nopCommerce file provider and fixes the
 * file path once. Writing, clearing, reading and path lookup all use that same path. Most file
 * errors are caught and dropped, so callers get no exception and no sign of failure.
 */
namespace MelveVo.Plugin.Misc.HistoryofChanges.Logger;

using Nop.Core.Infrastructure;
using System;
using System.IO;
using System.Threading.Tasks;

public class ZENDATRALogger
{
    private readonly INopFileProvider fileProvider;
    private readonly bool showDebugInfo;
    private string logName;
    private string fullLogFilePath;

    public ZENDATRALogger(bool showDebugInfo = false)
    {
        this.showDebugInfo = showDebugInfo;
        logName = PluginLog.SystemName;
        // A system name such as "X.Plugin.Y" becomes "X Y", giving the file "~/App_Data/X
        // YLog.txt".
        logName = logName.Replace(".Plugin.", " ");
        // An empty name falls back to a fixed default, so the file is never named just "Log.txt".
        if (logName.Length==0)
        {
            logName="ZENDATRALogger";
        }
        fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
        fullLogFilePath=fileProvider.MapPath("~/App_Data/"+logName+"Log.txt");
    }

    /// <summary>
    /// Writes the message to log file
    /// </summary>
    public async Task LogMessageAsync(string message)
    {
        try
        {
            // With debug output off, nothing is written, not even the timestamp line.
            if (!showDebugInfo)
            {
                return;
            }
            message = string.Format("[{0}]{1}{2}", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"), Environment.NewLine, message);

            try
            {
                // Once the file exceeds 10,485,760 bytes it is deleted whole, and this message
                // starts a fresh file. A failure here is ignored and the write is still attempted.
                if (fileProvider.FileExists(fullLogFilePath) && (fileProvider.FileLength(fullLogFilePath) > 10 * 1024 * 1024))
                {
                    fileProvider.DeleteFile(fullLogFilePath);
                }
            }
            catch { }

            // Append mode creates the file if it is missing, and FileShare.Read lets other readers
            // open it during the write.
            using var fs = new FileStream(fullLogFilePath, FileMode.Append, FileAccess.Write, FileShare.Read);
            using var sw = new StreamWriter(fs);
            await sw.WriteLineAsync(message);
        }
        catch { }
    }
    /// <summary>
    /// Deletes the log file
    /// </summary>
    public void ClearLogFile()
    {
        try
        {
            if (fileProvider.FileExists(fullLogFilePath))
            {
                fileProvider.DeleteFile(fullLogFilePath);
            }
        }
        catch
        {
        }
    }
    public string GetLogFilePath()
    {
        return fullLogFilePath;
    }
    public async Task<byte[]?> ReadAllBytesAsync()
    {
        // Null means either that no file exists or that reading failed; callers cannot tell which.
        if (!fileProvider.FileExists(fullLogFilePath))
        {
            return null;
        }
        try
        {
            return await fileProvider.ReadAllBytesAsync(fullLogFilePath);
        }
        catch { }
        return null;
    }
}
