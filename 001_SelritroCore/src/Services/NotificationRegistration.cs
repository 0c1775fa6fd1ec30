/*
 * Registers and unregisters a push notification registration ID with a web API, and decides when
 * registration is due again. Each request is built from the stored login refresh token, the new
 * ID, the hid given at construction and any cached earlier registration ID, then posted as JSON. A
 * successful registration stores today's date as epoch seconds, which IsRefreshNeeded compares
 * against a day threshold. Exceptions from these calls are caught and discarded, so callers get no
 * error signal.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Common.CommonEnums;
using static Selritro.Core.Common.CommonSettings;

namespace Selritro.Core.Services
{
    /// <summary>
    /// JSON body for both the register and unregister posts; OldRegId stays null when no
    /// registration is cached.
    /// </summary>
    class NotificationRegister
    {
        [JsonProperty(PropertyName = "token")]
        public string Token { get; set; }

        [JsonProperty(PropertyName = "regId")]
        public string RegId { get; set; }

        [JsonProperty(PropertyName = "oldRegId")]
        public string OldRegId { get; set; }

        [JsonProperty(PropertyName = "hid")]
        public int Hid { get; set; }
    }

    public class NotificationRegistration
    {
        private readonly IHttpService httpService;
        private readonly ISettingsService settingsService;

        private readonly int hid;

        public NotificationRegistration(ISettingsService settingsService, int hid)
        {
            // The HTTP service is created here rather than passed in, so each instance has its own
            // HttpService.
            httpService = new HttpService();
            this.settingsService = settingsService;

            this.hid = hid;
        }

        public bool IsRefreshNeeded()
        {
            if (CommonSettings.CurrentUserLogged != null)
            {
                // A missing or unparsable setting leaves the value at 0, which is then converted
                // as epoch seconds like any stored value.
                long.TryParse(settingsService.GetValueOrDefaultForGroup(SETTING_LASTDATE_NOTIFICATION_REFRESHED, string.Empty), out long ticksRefreshRegister);
                var dateRefreshNotificationToken = (DateTimeOffset)CommonFunctions.FromEpochSeconds(ticksRefreshRegister);
                // Compares local midnight today with the stored date: a date stored ten days ago
                // against a threshold of 7 gives 10 >= 7, so a refresh is due; with no logged-in
                // user the method returns false.
                if ((((DateTimeOffset)DateTimeOffset.Now.Date) - dateRefreshNotificationToken).TotalDays >= DAYS_FOR_REFREHS_NOTIFICATION_REGISTER)
                {
                    return true;
                }
            }

            return false;
        }

        public async Task RegisterAsync(string registrationID)
        {
            if (string.IsNullOrEmpty(registrationID))
                return;

            var loginData = settingsService.SecureStoreRead<Models.LoginData>(SETTING_LOGIN_DATA);
            if (loginData == null)
                return;

            var token = BuildRegister(loginData, registrationID);

            try
            {
                var resultRegister = await NotificationsRegister(token);
                if (resultRegister)
                {
                    // The cache is deleted only when an old ID was sent, and the date is written
                    // only on a true result, so a false result or an exception leaves
                    // IsRefreshNeeded answering as before.
                    if (token.OldRegId != null)
                        settingsService.SecureStoreDelete(SETTING_PN_REGISTRATION_DATA);

                    settingsService.AddOrUpdateValueForGroup(SETTING_LASTDATE_NOTIFICATION_REFRESHED, CommonFunctions.GetEpochDateSeconds((DateTimeOffset)DateTimeOffset.Now.Date));
                }
            }
            catch (Exception)
            {
            }
        }

        public async Task UnregisterAsync(Models.LoginData loginData, string registrationID)
        {
            try
            {
                // A null loginData throws inside BuildRegister and is caught below, so nothing is
                // sent or deleted.
                NotificationRegister token = BuildRegister(loginData, registrationID);

                // The server's result is ignored: the cache is removed after a true or false
                // reply, but not when the call throws.
                await NotificationsUnRegister(token);

                if (settingsService?.SecureStoreRead<NotificationRegisterCache>(SETTING_PN_REGISTRATION_DATA) != null)
                    settingsService?.SecureStoreDelete(SETTING_PN_REGISTRATION_DATA);
            }
            catch (Exception)
            {
            }
        }

        private NotificationRegister BuildRegister(Models.LoginData loginData, string registrationID)
        {
            var token = new NotificationRegister {
                Token = loginData.RefreshToken,
                RegId = registrationID,
                Hid = hid
            };

            // With no settings service or no cached entry, OldRegId remains null.
            var cache = settingsService?.SecureStoreRead<NotificationRegisterCache>(SETTING_PN_REGISTRATION_DATA);
            if (cache != null)
                token.OldRegId = cache.RegisterId;

            return token;
        }

        async Task<bool> NotificationsRegister(NotificationRegister token)
        {
            HttpContent content = new StringContent(JsonConvert.SerializeObject(token), Encoding.UTF8, "application/json");
            return await httpService.ExecuteQuery<bool>(WEB_API_POST_ME_NOTIFICATIONS_REGISTER, HttpOperationMode.POST, content, string.Empty, string.Empty).ConfigureAwait(false);
        }

        async Task<bool> NotificationsUnRegister(NotificationRegister token)
        {
            HttpContent content = new StringContent(JsonConvert.SerializeObject(token), Encoding.UTF8, "application/json");
            return await httpService.ExecuteQuery<bool>(WEB_API_POST_ME_NOTIFICATIONS_UNREGISTER, HttpOperationMode.POST, content, string.Empty, string.Empty).ConfigureAwait(false);
        }
    }
}
