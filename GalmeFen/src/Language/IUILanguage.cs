/*
 * Contract for localized text lookup by tag, including a variant that builds text from an
 * exception and its area.
 */
namespace GalmeFen.Language
{
	public enum ExceptionType
	{
		Api,
		Upload,
		Download
	}
	public interface IUILanguage
	{
        string CurrentLanguage { get; }

        Dictionary<string, string> DisplayTexts { get; }

        string GetDisplayText(string displayTagName);
		string GetDisplayText(Exception exception, ExceptionType exceptionType, string displayTagName);
    }
}
