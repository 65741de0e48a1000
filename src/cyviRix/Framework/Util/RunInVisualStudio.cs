/*
 * Starts an external program from a command array and can wrap the started process in a
 * WaitHandle, so callers can block on its exit with WaitOne or combine it with other handles
 * through WaitHandle.WaitAny.
 */
using System.Diagnostics;

namespace cyviRix.Framework.Util
{
    public class RunCommand
    {
        public static Process ExecuteCommand(params string [] cmd)
        {
            Process process = null;
            switch (cmd.Length)
            {
                case 0: // nothing to do
                    break;
                case 1: // just the filename, no parameters
                    process = Process.Start(cmd[0]);
                    break;
                default: // the file name plus parameters
                    // Elements after the first are joined with single spaces and no quoting, so
                    // {"app.exe", "a", "b c"} passes the argument line "a b c".
                    string paramsToFile = ""; 
                    for (int i = 1; i < cmd.Length; ++i)
                    {
                        if (i == 1)
                            paramsToFile = cmd[i];
                        else
                            paramsToFile = paramsToFile + " " + cmd[i];
                    }
                    process = Process.Start(cmd[0], paramsToFile);
                    break;
            }
            return process;
        }

        public static ProcessWaitHandle ExecuteWaitCommand(params string [] cmd)
        {
            Process process = ExecuteCommand(cmd);
            // Process.Start can return null, for instance when the shell hands the file to an
            // already running process; that null is passed through instead of a handle.
            return process == null ? null : new ProcessWaitHandle(process);
        }
    }

    public class ProcessWaitHandle : System.Threading.WaitHandle
    {
        private readonly Process process;

        public ProcessWaitHandle(Process ProcessToWaitFor)
        {
            this.process = ProcessToWaitFor;
            // ownsHandle is false, so disposing this wait handle leaves the process handle to the
            // Process object that the field keeps referenced; the handle is signaled when the
            // process exits.
            this.SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(ProcessToWaitFor.Handle, false);
        }
    }
}
