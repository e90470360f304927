/*
 * Handles the system-warning event by getting a message from TestDataPlugin and, when one comes
 * back, adding it to the event's warning list with the plugin's system name in front.
 */
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Data;
using System.Text.Encodings.Web;
using System.Threading.Tasks;


namespace MelveVo.Plugin.Misc.HistoryofChanges
{
    public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
    {

        public SystemWarningCreatedEventConsumer()
        {
        }

        public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
        {

            var obj = new TestDataPlugin();
            var systemWarning = await obj.GetMessageAboutLicenceAsync();

            // A null or empty message adds no warning and leaves the list unchanged.
            if (string.IsNullOrEmpty(systemWarning))
            {
                return;
            }

            // The text is built as the system name, a colon and space, then the message.
            eventMessage.SystemWarnings.Add(new SystemWarningModel()
            {
                Level = SystemWarningLevel.CopyrightRemovalKey,
                Text = $"{PluginLog.SystemName}: " + systemWarning,
                DontEncode = true
            });
        }
    }
}
