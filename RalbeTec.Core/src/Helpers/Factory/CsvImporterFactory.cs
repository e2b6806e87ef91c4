/*
 * Returns the CSV importer for T: EmailSenderRule gets its own importer, and any other type gets
 * the file detection rule importer.
 */
using RalbeTec.Core.DTO.ESR;

namespace RalbeTec.Core.Helpers.Factory
{
    public static class CsvImporterFactory
    {
        public static ICsvImporter<T> GetCsvImporter<T>()
        {
            return typeof(T) == typeof(EmailSenderRule) ? (ICsvImporter<T>)new EmailSenderRuleImporter() : (ICsvImporter<T>)new FileDetectionRuleImporter();
        }
    }
}
