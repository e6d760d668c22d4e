/*
 * Supplies user-interface text for the language chosen in the local settings database. The
 * constructor runs SetCurrentLanguage, which reads the LANGUAGE setting and joins it to the
 * language table. It then runs LoadDisplayText, which uses that name to fill a dictionary from tag
 * to text. This order is required because the second query takes CurrentLanguage as its parameter.
 * GetDisplayText looks tags up in that dictionary and returns a visible placeholder for unknown
 * tags, and its exception overload picks a tag suffix from the exception type.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Data;
using LorraLix.DataAccess;
using LorraLix.Exceptions;

namespace GalmeFen.Language;
public class UILanguage : IUILanguage
{
    public string CurrentLanguage { get; private set; }
    public Dictionary<string, string> DisplayTexts { get; private set; }
    private readonly IDataAccessor _dataAccessor;

    public UILanguage(IDataAccessor dataAccessor)
    {
        _dataAccessor = dataAccessor;

        CurrentLanguage = "";
        DisplayTexts = [];

        SetCurrentLanguage();
        LoadDisplayText();
    }

    public string GetDisplayText(string displayTagName) 
    {
        try 
        {
            // A missing or null entry gives a marker such as #~#NOLABELSET_LOGIN#~# for the tag
            // LOGIN, so an absent label shows on screen instead of failing.
            if (DisplayTexts.TryGetValue(displayTagName, out var e))
            {
                if (e == null)
                    return $"#~#NOLABELSET_{displayTagName}#~#";
                // Stored texts hold a literal backslash followed by n, which is turned into the
                // platform line break here.
                return e.Replace("\\n", Environment.NewLine);
            }
            return $"#~#NOLABELSET_{displayTagName}#~#";
        }
        catch 
        {
            return $"#~#NOLABELSET_{displayTagName}#~#";
        }
    }

    public string GetDisplayText(Exception exception, ExceptionType exceptionType, string displayTagName)
    {
        // Only API-type errors get a specific suffix, and a server-unavailable error shares the
        // maintenance text. Every other case falls back to _ERROR_GENERAL, so the tag UPLOAD
        // becomes UPLOAD_ERROR_GENERAL.
        if (exceptionType == ExceptionType.Api)
        {
            if (exception is PelmerexInvalidUserException)
                return GetDisplayText($"{displayTagName}_ERROR_INVALIDUSER");
            if (exception is PelmerexMaintenanceException)
                return GetDisplayText($"{displayTagName}_ERROR_MAINTENANCE");
            if (exception is PelmerexConnectionFailureException)
                return GetDisplayText($"{displayTagName}_ERROR_CONNECTIONFAIL");
            if (exception is PelmerexServerUnavailableException)
                return GetDisplayText($"{displayTagName}_ERROR_MAINTENANCE");
        }
        return GetDisplayText($"{displayTagName}_ERROR_GENERAL");
    }

    private void SetCurrentLanguage() 
    {
        string _sql = $@"
                SELECT
                    language.LanguageName
                FROM
                    zp_Settings AS setting
                    INNER JOIN zp_Text_Languages AS language
                        ON language.TextLanguageID = setting.SettingValue
                WHERE
                    setting.SettingName = 'LANGUAGE'
                ;";
        try 
        {
            DataSet language = _dataAccessor.Retrieve(new DataRequest(_sql));
            // If no setting matches, CurrentLanguage stays empty and the text query then runs with
            // an empty language name. The result must contain at least one table.
            if (language.Tables[0].Rows.Count > 0)
                CurrentLanguage = language.Tables[0].Rows[0][0].ToString() ?? "";
            else
                CurrentLanguage = "";
        }
        catch 
        { 
            throw; 
        }            
    }

    private void LoadDisplayText() 
    {
        DisplayTexts = new Dictionary<string, string>();
        string _sql = $@"
                SELECT
                    textTag.Tag,
                    displayText.Text
                FROM
                    zp_Text_Languages AS language
                    INNER JOIN zp_Text AS displayText
                        ON displayText.TextLanguageID = language.TextLanguageID
                    INNER JOIN zp_Text_Tags AS textTag
                        ON textTag.TextTagID = displayText.TextTagID
                WHERE
                    language.LanguageName = $languageName
                ORDER BY
                    textTag.Tag
                ;";
        List<DataParameter> _dataParams =
        [
            new()
            {
                Key = "$languageName",
                Value = CurrentLanguage
            },
        ];
        try
        {
            DataSet displayText = _dataAccessor.Retrieve(new DataRequest(_sql, _dataParams));
            // Each row adds one tag. DisplayTexts.Add throws on a duplicate tag, and that
            // exception leaves the constructor.
            for (int row = 0; row < displayText.Tables[0].Rows.Count; row++)
            {
                var key = displayText.Tables[0].Rows[row]["Tag"].ToString();
                if (key != null)
                {
                    var value = displayText.Tables[0].Rows[row]["Text"].ToString();
                    if (value != null)
                        DisplayTexts.Add(key, value);
                }
            }
        }
        catch 
        { 
            throw; 
        }
    }
}
