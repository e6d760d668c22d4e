using Foundation;

namespace EvleLia.Platforms.MacCatalyst
{
    public class ExecuteAppleScript
    {
        // This method takes a command string and executes it, returning the result.
        public string ExecuteCommand(string command)
        {
            // Errors from compile or execute land in the output dictionary and are not checked; a
            // failed run returns whatever StringValue yields.
            try
            {
                NSDictionary? execOutput = null;
                NSAppleScript script = new NSAppleScript(command);
                script.CompileAndReturnError(out execOutput);
                return script.ExecuteAndReturnError(out execOutput).StringValue;
            }
            catch
            {
                throw;
            }
        }
    }
}
