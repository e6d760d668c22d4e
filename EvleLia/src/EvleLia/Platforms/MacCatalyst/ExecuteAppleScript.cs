using System;
using Foundation;

namespace EvleLia.Platforms.MacCatalyst
{
    public class ExecuteAppleScript
    {
        // This method takes a command string and executes it, returning the result.
        public string ExecuteCommand(string command)
        {
            // Errors from compile or execute land in the output dictionary and are raised as an
            // exception carrying that dictionary's description.
            try
            {
                NSDictionary? execOutput = null;
                NSAppleScript script = new NSAppleScript(command);
                if (!script.CompileAndReturnError(out execOutput))
                    throw new InvalidOperationException(execOutput?.ToString());
                NSAppleEventDescriptor? result = script.ExecuteAndReturnError(out execOutput);
                if (result == null)
                    throw new InvalidOperationException(execOutput?.ToString());
                return result.StringValue;
            }
            catch
            {
                throw;
            }
        }
    }
}
