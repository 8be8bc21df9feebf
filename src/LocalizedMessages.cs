using System.Globalization;
using System.Resources;

namespace Intel.SBA.Utils
{
    public enum MessagesId
    {
        ApplicationSettingsViewModel_OverrideSettingsAdminControl,
        HealthCenterTaskSchedulerTasksDescription
    }

    public enum NonLocalizedMessagesId
    {
        ProgramDataFolderName
    }

    /// <summary>
    /// Looks messages up by their id's name in the library's Messages resource.
    /// </summary>
    public static class LocalizedMessages
    {
        private static readonly ResourceManager Messages = new ResourceManager("Intel.SBA.Utils.Messages", typeof(LocalizedMessages).Assembly);

        /// <summary>
        /// The message in the current UI culture.
        /// </summary>
        public static string GetMessage(MessagesId id)
        {
            return Messages.GetString(id.ToString());
        }

        /// <summary>
        /// Names and paths that stay the same in every language, looked up in the invariant culture.
        /// </summary>
        public static string GetMessage(NonLocalizedMessagesId id)
        {
            return Messages.GetString(id.ToString(), CultureInfo.InvariantCulture);
        }
    }

    public static class LocalizationHelper
    {
        /// <summary>
        /// The cultures the library ships messages in.
        /// </summary>
        public static readonly string[] SupportedLanguages = { "en-US" };
    }
}
