using System;
using System.Linq;
using Zentevik.GALNENIA.SpeechExec.Common.Enums;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Recognition.Data;

namespace Zentevik.GALNENIA.SpeechExec.Recognition.Helpers
{
    /// <summary>
    /// The kinds of document template; the server's template table holds classic (.rtf/.txt
    /// document) templates.
    /// </summary>
    public enum SupportedTemplateType
    {
        Classic = 0,
    }

    /// <summary>
    /// File access for the template manager.
    /// </summary>
    public class TemplateManagerHelper
    {
        /// <summary>
        /// The path with environment variables expanded and made absolute, or "" when no file is
        /// there.
        /// </summary>
        public string GetExistingTemplatePath(string templatePath)
        {
            string resolvedPath = DirectoryHelper.resolvePath(templatePath);
            return resolvedPath != "" && DirectoryHelper.CommonFastFileExists(resolvedPath, FileExistsCheckMethod.diFile) ? resolvedPath : "";
        }
    }

    /// <summary>
    /// Picks the document template for a dictation from the template rules.
    /// </summary>
    public class TemplateManager
    {
        private readonly TemplateManagerHelper m_helper;

        public TemplateManager(TemplateManagerHelper helper)
        {
            m_helper = helper;
        }

        public bool IsTemplateInUse { get; set; }

        public string DefaultTemplatePath { get; set; }

        /// <summary>
        /// Rows of author, worktype and template path; an empty author or worktype matches any.
        /// </summary>
        public DSTemplates.SrTemplateDataTable Templates { get; set; }

        /// <summary>
        /// The most specific existing template: a row for the author and worktype, then one for
        /// the author only, then one for the worktype only, then a row for anyone, then the default
        /// template. "" when templates are off or no such file exists.
        /// </summary>
        public string GetTemplatePath(string author, string worktype, SupportedTemplateType templateType)
        {
            if (!IsTemplateInUse || templateType != SupportedTemplateType.Classic)
                return "";

            var rows = Templates?.Rows.Cast<DSTemplates.SrTemplateRow>() ?? Enumerable.Empty<DSTemplates.SrTemplateRow>();
            var candidatePaths = rows
                .Where(row => Matches(row.Author, author) && Matches(row.Worktype, worktype))
                .OrderByDescending(row => (IsSet(row.Author) ? 2 : 0) + (IsSet(row.Worktype) ? 1 : 0))
                .Select(row => row.TemplatePath)
                .Concat(new[] { DefaultTemplatePath });

            return candidatePaths.Select(m_helper.GetExistingTemplatePath).FirstOrDefault(path => path != "") ?? "";
        }

        private static bool IsSet(string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        private static bool Matches(string ruleValue, string value)
        {
            return !IsSet(ruleValue) || string.Equals(ruleValue.Trim(), (value ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
