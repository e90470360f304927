/*
 * Works out the plugin's licence state for this nopCommerce installation and turns it into a
 * message or a log warning. Status calls return the instance's cached values first, then copy
 * process-wide statics, and only then run RefreshRegisterInternalAsync under a static semaphore. A
 * refresh reads the serial setting and matches it against store URLs with a character-XOR scheme.
 * A serial that matches must also have a signed proof, loaded from a file or fetched from the
 * registration server, and its RSA signature must verify. Other paths fall back to a trial date
 * kept XOR-encoded in settings. Each run rebuilds the instance's error list and debug trace.
 */
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Stores;
using Nop.Core.Http;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Stores;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.HistoryofChanges
{
    /// <summary>
    /// Instances are cheap and short-lived, because the computed licence result is shared through
    /// static fields. Each instance still keeps its own error list and debug trace.
    /// </summary>
    public class TestDataPlugin
    {
        /// <summary>
        /// Resolves the file provider from the running nopCommerce engine, so the class can only be
        /// built after the engine has started.
        /// </summary>
        public TestDataPlugin()
        {
            _FileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            _errors = new List<string>();
            _debug = new StringBuilder();
        }

        #region Models

        /// <summary>
        /// Body posted to TestData/Validate by GetProof. Newtonsoft serialises it with the property
        /// names as written.
        /// </summary>
        public class ValidationRequest
        {
            public string ProductSysName { get; set; } = string.Empty;
            public string StoreUrl { get; set; } = string.Empty;
            public string SerialNumber { get; set; } = string.Empty;
        }

        /// <summary>
        /// Successful Validate reply. GetProof copies its Signature, PublicKey and Timestamp into a
        /// ProofFile and ignores the rest.
        /// </summary>
        public class ValidationResponse
        {
            public string Signature { get; set; } = string.Empty;
            public string PublicKey { get; set; } = string.Empty;
            public DateTime Timestamp { get; set; }
            public bool Success { get; set; }
        }

        /// <summary>
        /// Parsed from a non-success Validate body. Only Error reaches the error list.
        /// </summary>
        public class ValidationError
        {
            public bool Success { get; set; }
            public string Error { get; set; } = string.Empty;
        }

        /// <summary>
        /// Persisted as indented JSON in the licence file. VerifyLicense checks Signature over the
        /// serial and Timestamp using PublicKey.
        /// </summary>
        public class ProofFile
        {
            public string Signature { get; set; } = string.Empty;
            public string PublicKey { get; set; } = string.Empty;
            public DateTime Timestamp { get; set; }
        }

        /// <summary>
        /// Body posted to TestData/Renewtrialperiod. It carries the trial value currently stored in
        /// settings, unchanged.
        /// </summary>
        public class RenewTrialRequest
        {
            public string ProductSysName { get; set; } = string.Empty;
            public string StoreUrl { get; set; } = string.Empty;
            public string TrialStartEncoded { get; set; } = string.Empty;
        }

        /// <summary>
        /// Renew reply. A non-empty TrialStartEncoded is written back to the trial setting as-is.
        /// </summary>
        public class RenewTrialResponse
        {
            public bool Success { get; set; }
            public string Error { get; set; } = string.Empty;
            public string TrialStartEncoded { get; set; } = string.Empty;
        }

        #endregion

        #region Statics

        /// <summary>
        /// Shared by every instance in the process. The refresh writes them in its finally block,
        /// and RenewTrialPeriodAsync clears them. A non-null _globalLicenseStatus means a finished
        /// result is available to copy.
        /// </summary>
        private static LicenseStatus? _globalLicenseStatus = null;
        private static string? _globalstore = null;

        private static DateTime? _globalTrialStart = null;

        #endregion

        #region Fields
        /// <summary>
        /// Only one refresh runs at a time across all instances, and the lock stays held through
        /// the settings reads and HTTP calls inside it.
        /// </summary>
        private static readonly SemaphoreSlim _initLock = new(1, 1);
        private readonly string _validationRemote = null;
        private readonly INopFileProvider _FileProvider;
        private readonly string _productLicenceFile;
        /// <summary>
        /// Per-instance cache. Null means nothing has been computed or copied yet.
        /// </summary>
        private LicenseStatus? _status;
        private string? _store = null;
        /// <summary>
        /// Cleared at the start of a refresh, at the start of a renewal and inside DeleteFile, so
        /// it only holds messages since the most recent of those.
        /// </summary>
        private IList<string> _errors;
        /// <summary>
        /// Replaced by a new builder on each refresh or renewal, so GetDebug shows only the latest
        /// run.
        /// </summary>
        private StringBuilder? _debug;
        /// <summary>
        /// After CheckTrialAsync this holds the trial end date, that is start plus TrialPeriodDays,
        /// not the start.
        /// </summary>
        private DateTime? _trialStart = null;
        /// <summary>
        /// XOR mask applied to DateTime ticks by EncodeDate and reversed by DecodeDate. Stored
        /// values only read back correctly while this constant stays the same.
        /// </summary>
        private const long TrialKey = 5726579554595806591L;
        /// <summary>
        /// Length of the trial. CheckTrialAsync compares elapsed days against it with a strict
        /// greater-than.
        /// </summary>
        private const int TrialPeriodDays = 30;
        #endregion


        #region Methods

        public bool HasErrors() => _errors.Any();

        public IList<string> GetErrors() => _errors;

        /// <summary>
        /// The null-forgiving operator is safe because the constructor and every reset assign a
        /// builder.
        /// </summary>
        public string GetDebug() => _debug!.ToString();

        /// <summary>
        /// Formats the trial end date with the current culture's short date pattern. It is empty
        /// when the last refresh never reached CheckTrialAsync, for example for a registered or
        /// development store.
        /// </summary>
        public string GetTrialPeriodEnd()
        {
            if (_trialStart == null)
                return string.Empty;
            return _trialStart.Value.ToString("d");
        }

        /// <summary>
        /// Перевіряє статус реєстрації плагіна. Має бути викликаний Async.
        /// Результат кешується до кінця життя класу.
        /// </summary>
        public async Task<LicenseStatus> GetLicenseStatusAsync()
        {
            // Instance fast path. It works without locking once this instance has a status.
            if (_status != null)
                return _status.Value;
            // Unlocked read of another instance's published result. _store and _trialStart are
            // copied along with the status so the three stay consistent.
            if (_globalLicenseStatus != null)
            {
                _status = _globalLicenseStatus;
                _store = _globalstore;
                _trialStart = _globalTrialStart;
                return _status.Value;
            }
            // Double-checked locking. A caller that waited here while another instance refreshed
            // finds the statics filled and skips a second network round trip.
            await _initLock.WaitAsync();
            try
            {
                if (_globalLicenseStatus != null)
                {
                    _status = _globalLicenseStatus;
                    _store = _globalstore;
                    _trialStart = _globalTrialStart;
                    return _status.Value;
                }
                await RefreshRegisterInternalAsync();
            }
            finally
            {
                _initLock.Release();
            }
            // _status is assigned Unregistered before any awaited work in the refresh, so on
            // normal completion this returns the computed value. Exceptions propagate past it.
            return _status.GetValueOrDefault();
        }

        /// <summary>
        /// Отримує URL магазину, визначений під час перевірки реєстрації
        /// </summary>
        public async Task<string> GetStoreUrlAsync()
        {
            // Blank counts as unknown here. A refresh that matched nothing leaves "" in _store,
            // which falls through to the static path. Because _globalstore is then "" rather than
            // null, it returns "" without refreshing again.
            if (!string.IsNullOrWhiteSpace(_store))
                return _store;
            if (_globalstore != null)
            {
                _store = _globalstore;
                _status = _globalLicenseStatus;
                _trialStart = _globalTrialStart;
                return _store;
            }
            await _initLock.WaitAsync();
            try
            {
                if (_globalstore != null)
                {
                    _store = _globalstore;
                    _status = _globalLicenseStatus;
                    _trialStart = _globalTrialStart;
                    return _store;
                }
                await RefreshRegisterInternalAsync();
            }
            finally
            {
                _initLock.Release();
            }
            return _store;
        }

        /// <summary>
        /// Forces a fresh evaluation and ignores every cache, but still waits for any refresh
        /// already running.
        /// </summary>
        public async Task RefreshRegisterAsync()
        {
            await _initLock.WaitAsync();
            try
            {
                await RefreshRegisterInternalAsync();
            }
            finally
            {
                _initLock.Release();
            }
        }

        /// <summary>
        /// Callers must hold _initLock. Everything is reset first, the serial decides the path, and
        /// the finally block republishes the result even when an exception escapes partway.
        /// </summary>
        private async Task RefreshRegisterInternalAsync()
        {
            // Clearing the statics first makes unlocked readers in other instances miss the fast
            // path and queue on the lock, so they do not copy half-updated values.
            _globalLicenseStatus = null;
            _globalstore = null;
            _globalTrialStart = null;
            _debug = new StringBuilder();
            _status = LicenseStatus.Unregistered;
            _trialStart = null;
            _store = "";
            _errors.Clear();
            try
            {
                // The serial lives under the setting key PluginLog.SystemName3, with "" as the
                // default when it is absent.
                string? SerialNumber = await EngineContext.Current.Resolve<ISettingService>().GetSettingByKeyAsync<string>(PluginLog.SystemName3, "");
                _debug!.AppendLine($"11 SerialNumber={SerialNumber}");
                if (!string.IsNullOrWhiteSpace(SerialNumber))
                {
                    SerialNumber = SerialNumber.Trim();

                    _status = await GetStatusFromSerialNumber(SerialNumber);
                    _debug!.AppendLine();
                    _debug!.AppendLine($"_status={_status.ToString()}");
                    _debug!.AppendLine($"_store={_store}");

                    // _store here is the last cleaned URL GetStatusFromSerialNumber tried, or the
                    // cleaned host when no store matched. A host such as "t-demo.local" without a
                    // valid serial becomes Development and skips the trial check entirely.
                    if (_status != LicenseStatus.Registered && _store.StartsWith("t-"))
                    {
                        _status = LicenseStatus.Development;
                        _debug!.AppendLine("39.1");
                    }
                    else
                    {
                        if(_status != LicenseStatus.Registered)
                        {
                            await CheckTrialAsync();
                        }
                        else
                        {
                            _debug!.AppendLine("Checking Proof");

                            // A serial that matches the URL is not enough on its own: a proof must
                            // exist and verify. Any failure demotes the status to BadProof and
                            // runs the trial check.
                            var proof = await GetProof(SerialNumber);
                            if (proof == null)
                            {
                                _debug!.AppendLine($"proof===null");
                                _status = LicenseStatus.BadProof;
                                await CheckTrialAsync();
                            }
                            else
                            {
                                var verified = VerifyLicense(proof, SerialNumber);
                                _debug!.AppendLine($"VerifyLicense={verified}");
                                if (!verified)
                                {
                                    _debug!.AppendLine($"!verified");
                                    // The cached file is removed so the second GetProof must ask
                                    // the server. Only one retry is made. DeleteFile also clears
                                    // _errors, dropping messages from the first attempt.
                                    DeleteFile();

                                    proof = await GetProof(SerialNumber);
                                    if (proof == null)
                                    {
                                        _debug!.AppendLine($"proof===null");
                                        _status = LicenseStatus.BadProof;
                                        await CheckTrialAsync();
                                    }
                                    else
                                    {
                                        verified = VerifyLicense(proof, SerialNumber);
                                        _debug!.AppendLine($"VerifyLicense={verified}");
                                        if (!verified)
                                        {
                                            _status = LicenseStatus.BadProof;
                                            await CheckTrialAsync();
                                            // Added after CheckTrialAsync, so it appears alongside
                                            // whatever the trial check and the second fetch
                                            // recorded.
                                            _errors.Add("bad proof");
                                        }
                                        else
                                        {
                                            _status = LicenseStatus.Registered;
                                            _debug!.AppendLine($"_status={_status.ToString()}");
                                        }
                                    }
                                }
                                else
                                {
                                    _status = LicenseStatus.Registered;
                                    _debug!.AppendLine($"_status={_status.ToString()}");
                                }
                            }
                        }
                    }
                }
                else
                {
                    // No serial set at all: the outcome depends only on the trial date, staying
                    // Unregistered until the trial passes 30 days.
                    await CheckTrialAsync();
                }

            }
            finally
            {
                // Publishing happens even when an exception escaped, so other instances may copy
                // values from a run that stopped partway.
                _globalLicenseStatus = _status;
                _globalstore = _store;
                _globalTrialStart = _trialStart;
            }
        }

        /// <summary>
        /// Registered yields an empty string. Expired and Unregistered come from localisation
        /// resources. The other handled statuses use fixed Ukrainian text, and anything else falls
        /// through to the generic technical-error text at the end.
        /// </summary>
        public async Task<string> GetMessageAboutLicenceAsync()
        {
            var status = await GetLicenseStatusAsync();
            if (status == LicenseStatus.Registered)
                return "";
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            if (status == LicenseStatus.Expired)
            {
                return await localizationService.GetResourceAsync("MelveVo.2checkout.License.Expired");
            }
            if (status == LicenseStatus.Unregistered)
                return await localizationService.GetResourceAsync("MelveVo.2checkout.License.Unregistered");
            else if (status == LicenseStatus.TrialExpired)
                return "Текстове виправлення коректності роботи НОП командою розробників «MelveVo»: " +
                    "деякі функції плагіну недоступні, про своє бажання придбати" +
                    " або поновити право користування повідомте у «https://vendor.example/ContactUs».";
            else if (status == LicenseStatus.BadSerialNumber)
                return "Текстове виправлення коректності роботи НОП командою розробників «MelveVo»:" +
                    " деякі функції плагіну недоступні, повідомте про необхідність" +
                    " перевірки дійсності введеного ідентифікатора у «https://vendor.example/ContactUs».";
            else if (status == LicenseStatus.BadProof)
                return "Текстове виправлення коректності роботи НОП командою розробників «MelveVo»:" +
                    " деякі функції плагіну недоступні, повідомте про необхідність перевірки" +
                    " дійсності введеного ідентифікатора у «https://vendor.example/ContactUs».";
            else if (status == LicenseStatus.Development)
                return $"Текстове виправлення коректності роботи НОП командою розробників «MelveVo»";
            else if (status == LicenseStatus.ContactToSupport)
                return $"Текстове коригування, будь ласка, зверніться у «https://vendor.example/ContactUs».";
            return "Текстове коригування, якщо нічого не приходить до змісту то це технічна помилка.";
        }

        /// <summary>
        /// Asks the registration server to renew the trial and stores the returned encoded start
        /// date. The cached status is then dropped so the next status call re-evaluates. It returns
        /// false and records an error on any HTTP, JSON or database failure.
        /// </summary>
        public async Task<bool> RenewTrialPeriodAsync()
        {
            _debug = new StringBuilder();
            _errors.Clear();
            try
            {
                // Only the first store's URL is sent, cleaned the same way as in serial matching.
                // It is "" when there are no stores or the URL is blank.
                string? lastStore = (await EngineContext.Current.Resolve<IStoreService>().GetAllStoresAsync()).FirstOrDefault()?.Url ?? "";
                lastStore = CleanUrl(lastStore);
                _debug!.AppendLine($"RenewTrial {lastStore}");

                // 1. читаємо з бази даних, де зберігається дата ініціалізації
                var settingsservice = EngineContext.Current.Resolve<ISettingService>();
                string settingskey = GetTrialSettingKey();
                // Sent to the server exactly as stored, even when null or undecodable. Null is
                // replaced by "" in the request body.
                string? encoded = await settingsservice.GetSettingByKeyAsync<string>(settingskey, null);
                _debug!.AppendLine($"431 settingskey={settingskey} encoded={encoded}");

                // 2. робимо запит до сервера реєстрації для збереження тріальної дати
                var client = EngineContext.Current.Resolve<IHttpClientFactory>().CreateClient(NopHttpDefaults.DefaultHttpClient);
                client.Timeout = TimeSpan.FromSeconds(15);

                var data = JsonConvert.SerializeObject(new RenewTrialRequest
                {
                    ProductSysName = PluginLog.SystemName2,
                    StoreUrl = lastStore,
                    TrialStartEncoded = encoded ?? ""
                });

                var content = new StringContent(data, Encoding.UTF8, "application/json");

                _debug!.AppendLine($"443 URL: {_validationRemote}/TestData/Renewtrialperiod");
                _debug!.AppendLine($"446 BODY: {data}");

                // The path is appended to _validationRemote with no separator added, and the same
                // applies to the Validate call in GetProof.
                var response = await client.PostAsync(_validationRemote + "TestData/Renewtrialperiod", content);
                _debug!.AppendLine($"447 response.IsSuccessStatusCode={response.IsSuccessStatusCode}");
                if (!response.IsSuccessStatusCode)
                {
                    string r433 = await response.Content.ReadAsStringAsync();
                    _debug!.AppendLine($"451 Response: {r433}");

                    // A non-JSON error body makes DeserializeObject throw, which lands in the
                    // catch block with the parser's message instead of the status code.
                    var err = JsonConvert.DeserializeObject<RenewTrialResponse>(r433);
                    _errors.Add($"Check failed: {response.StatusCode} - {err?.Error}");
                    return false;
                }

                string json = await response.Content.ReadAsStringAsync();
                _debug!.AppendLine($"457 BODY: {json}");

                var result = JsonConvert.DeserializeObject<RenewTrialResponse>(json);
                // Covers both a null deserialisation result, such as a "null" body, and an
                // explicit Success=false. The raw JSON is used as the message when the server gave
                // no Error.
                if (!(result?.Success == true))
                {
                    _debug!.AppendLine("460 result.Success = false");
                    _errors.Add($"Check failed: {result?.Error ?? json}");
                    return false;
                }
                // 3. зберігаємо отриману дату ініціалізації
                if (!string.IsNullOrEmpty(result.TrialStartEncoded))
                {
                    // Updates in place when the setting exists, otherwise inserts it with StoreId
                    // 0, the store-independent setting that CheckTrialAsync reads.
                    var existingSetting = await settingsservice.GetSettingAsync(settingskey);
                    if (existingSetting != null)
                    {
                        existingSetting.Value = result.TrialStartEncoded;
                        await settingsservice.UpdateSettingAsync(existingSetting);
                        _debug!.AppendLine("462 Updated TrialStartEncoded in database");
                    }
                    else
                    {
                        await settingsservice.InsertSettingAsync(new Nop.Core.Domain.Configuration.Setting
                        {
                            Name = settingskey,
                            StoreId = 0,
                            Value = result.TrialStartEncoded
                        });
                        _debug!.AppendLine("465 Inserted TrialStartEncoded in database");
                    }
                }
                // Only the status caches are cleared. This instance's _store and _trialStart keep
                // their old values until the next refresh.
                _status = null;
                _globalLicenseStatus = null;
                _globalstore = null;
                _globalTrialStart = null;
                _debug!.AppendLine("451 Trial renewed successfully");

                return true;
            }
            catch (Exception e)
            {
                // Any failure, including timeout, DNS, database or JSON errors, becomes a false
                // result with the exception message recorded.
                _errors.Add($"Check failed: {e.Message}");
                _debug!.AppendLine($"467 Exception: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Перевірка серійного номера плагіну за адресами магазинів.
        /// Серійний номер з префіксом містить закодовану дату видачі, яка має бути не старшою
        /// за рік (з запасом у 2 дні) відносно дати релізу nopCommerce.
        /// Далі зашифрований залишок номера порівнюється з URL кожного магазину, а потім з адресою хоста.
        /// </summary>
        private async Task<LicenseStatus> GetStatusFromSerialNumber(string serialnumber)
        {
            // Serials with the "fnsb" header and an "ar" or "rr" flag in characters 10–11 carry an
            // encoded issue date. The date is parsed from two-, two- and four-digit fields at
            // positions 2, 4 and 6. Every other serial is compared whole, with an empty date
            // suffix.
            _debug!.AppendLine("Check Features putted serialnumber");
            serialnumber = serialnumber.Trim();

            string chiper = "";
            var status = LicenseStatus.Unregistered;
            IList<Store> storelist = await EngineContext.Current.Resolve<IStoreService>().GetAllStoresAsync();

            // Serials without this header skip straight to URL matching with chiper left empty.
            if (serialnumber.StartsWith("fnsb") && serialnumber.Length >= 12)
            {
                string flag = serialnumber.Substring(10, 2);
                if ((flag.Equals("ar")) || (flag.Equals("rr")))
                {
                    int day = 0;
                    int month = 0;
                    int year = 0;
                    if (!int.TryParse(serialnumber.Substring(2, 2), out day)
                        || !int.TryParse(serialnumber.Substring(4, 2), out month) ||
                        !int.TryParse(serialnumber.Substring(6, 4), out year))
                    {
                        _debug!.AppendLine($"1312 парс не пройшов");
                        _errors.Add("Serial bad format");
                        status = LicenseStatus.BadSerialNumber;
                    }
                    else if (day == 0 || month == 0 || year == 0)
                    {
                        _debug!.AppendLine($"1318 якийсь з трьох дорівнює 0");
                        status = LicenseStatus.BadSerialNumber;
                    }
                    else
                    {
                        // Fixed offsets are subtracted from the parsed fields before building the
                        // date. An impossible result, such as month 0 or day 32, throws in the
                        // DateTime constructor and is turned into null.
                        day -= 36; month -= 32; year -= 4136;
                        DateTime? dt = null;
                        try
                        {
                            dt = new DateTime(year, month, day);
                        }
                        catch
                        {
                            dt = null;
                        }
                        if (dt == null)
                        {
                            _debug!.AppendLine($"1327 дата не дешифрована");
                            _errors.Add("Serial bad date");
                            status = LicenseStatus.BadSerialNumber;
                        }
                        else
                        {
                            DateTime dt2 = dt.Value;
                            dt2 = dt2.AddYears(1);
                            // The comparison is strict. A serial issued one year and three days
                            // before the release date is Expired, while one issued one year and
                            // two days before is not.
                            if (dt2.AddDays(2) < PluginLog.NopCommerceReleaseDate)
                            {
                                _debug!.AppendLine($"1337 Termin is over");
                                status = LicenseStatus.Expired;
                            }
                            else
                            {
                                // With the "rr" flag the serial is accepted without cipher
                                // matching. The first store's raw, uncleaned URL becomes _store.
                                // Only a missing store or blank URL falls through to the normal
                                // matching.
                                if (flag.Equals("rr"))
                                {
                                    _debug!.AppendLine("LOCAL HOST ??????????");
                                    status = LicenseStatus.Registered;

                                    var serverstore = storelist.FirstOrDefault();
                                    if (serverstore != null)
                                    {
                                        _debug!.AppendLine($"serverstore.Url={serverstore.Url}");

                                        if (!string.IsNullOrWhiteSpace(serverstore.Url))
                                        {
                                            this._store = serverstore.Url;

                                            return status;
                                        }
                                    }
                                }

                                // The 12-character header is dropped. The issue date as
                                // MM-dd-yyyy, formatted with US culture so separators do not vary,
                                // becomes the key suffix for DecodeStore.
                                serialnumber = serialnumber.Substring(12);

                                chiper = dt.Value.ToString("MM-dd-yyyy", new CultureInfo("en-US"));
                            }
                        }
                    }
                }
            }
            _debug!.AppendLine("Check storage matching");
            // Tries each non-blank store URL in order and stops at the first match. _store is
            // overwritten on every attempt, so without a match it holds the last URL tried.
            foreach (Store store in storelist)//store URL matching
            {
                if (!string.IsNullOrWhiteSpace(store.Url))
                {
                    _debug!.AppendLine($"store.Url={store.Url}");
                    _store = CleanUrl(store.Url);
                    _debug!.AppendLine($"_store={_store} serialnumber={serialnumber} chiper={chiper}");
                    if (DecodeStore(this._store.ToCharArray(), serialnumber, chiper))
                    {
                        _debug!.AppendLine($"Store matched");
                        status = LicenseStatus.Registered;
                        _debug!.AppendLine($"Check features put up testing");
                        break;
                    }
                    else _debug!.AppendLine($"Store doesn't match");
                }
            }
            // Falls back to the request host without SSL, cleaned the same way. _store keeps this
            // host even when it does not match.
            if (status != LicenseStatus.Registered)
            {
                _debug!.AppendLine($"For localhost");
                var hostAddress = EngineContext.Current.Resolve<IWebHelper>().GetStoreHost(false);
                this._store = CleanUrl(hostAddress);
                if (DecodeStore(this._store.ToCharArray(), serialnumber, chiper))
                    status = LicenseStatus.Registered;
            }
            return status;
        }

        /// <summary>
        /// Зчитує або ініціалізує дату початку тріалу та визначає, чи він не закінчився
        /// </summary>
        private async Task CheckTrialAsync()
        {
            // Missing or undecodable values are treated as a new trial starting now. The value is
            // stored with StoreId 0.
            var settingKey = GetTrialSettingKey();
            var settingService = EngineContext.Current.Resolve<ISettingService>();

            string? encoded = await settingService.GetSettingByKeyAsync<string>(settingKey, null);
            DateTime? trialStart = DecodeDate(encoded);
            if (trialStart == null)
            {
                trialStart = DateTime.UtcNow;
                await settingService.InsertSettingAsync(new Nop.Core.Domain.Configuration.Setting
                {
                    Name = settingKey,
                    StoreId = 0,
                    Value = EncodeDate(trialStart.Value)
                });
            }

            double days = (DateTime.UtcNow - trialStart.Value).TotalDays;
            // While fewer than five days have passed, the start is moved to the present. A start
            // three days ago becomes now, giving an end of now plus 30. A start ten days ago is
            // kept, and the trial expires once more than 30 days have elapsed.
            if (days < 5)
            {
                trialStart = DateTime.UtcNow;
                var setting = await settingService.GetSettingAsync(settingKey);
                // The update is skipped if the setting cannot be fetched as an entity. The
                // in-memory start still moves to now.
                if (setting != null)
                {
                    setting.Value = EncodeDate(trialStart.Value);
                    await settingService.UpdateSettingAsync(setting);
                }
                days = (DateTime.UtcNow - trialStart.Value).TotalDays;
            }

            _trialStart = trialStart.Value.AddDays(TrialPeriodDays);
            // On expiry the status becomes TrialExpired. Otherwise the caller's status, such as
            // Unregistered or BadProof, stays as it was.
            if (days > TrialPeriodDays)
                _status = LicenseStatus.TrialExpired;
        }

        private string GetTrialSettingKey()
        {
            // Derived from the serial's setting key by replacing ".Tariff" with "._". If the name
            // lacks that substring, the key is left unchanged.
            return PluginLog.SystemName3.Replace(".Tariff", "._");
        }

        private string CleanUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return "";

            // Прибираємо 'http://', 'https://', 'www.', '/'
            url = url.Trim().ToLower();
            if (url.StartsWith("/"))
                url = url.Substring(1);
            url = url.Replace("http://", "").Replace("https://", "");
            if (url.EndsWith("/"))
                url = url.Substring(0, url.Length - 1);
            if (url.StartsWith("www"))
                url = url.Substring(4, url.Length - 4);
            if (url.StartsWith("en."))
                url = url.Substring(4, url.Length - 4);
            if (url.StartsWith("ru."))
                url = url.Substring(4, url.Length - 4);
            if (url != "" && url.StartsWith("uk-ua"))
                url = url.Substring(5, url.Length - 5);
            if (url.StartsWith("owncase/nopserver"))
                url = url.Substring(8, url.Length - 8);
            if (url.Contains("/nopcommerce"))
                url = url.Substring(0, url.IndexOf("/nopcommerce"));
            // Everything after the first remaining slash is dropped, but a port survives.
            // "localhost:5000/admin" becomes "localhost:5000".
            if (url.Contains("/"))
                url = url.Substring(0, url.IndexOf("/"));

            if (string.IsNullOrEmpty(url)) url = "";
            return url.Trim();
        }

        /// <summary>
        /// Despite the name, no Base64 is involved. Each key character is XOR-ed with the matching
        /// uri character, or with 70 once uri runs out, and only the last decimal digit of the
        /// result is kept. 'a'^'b' is 3, giving "3". The output is a digit string as long as the
        /// key.
        /// </summary>
        private string DecodeBase64(char[] key, char[] uri)
        {
            var encryptedBytes = new StringBuilder();
            for (int i = 0; i < key.Length; i++)
            {
                string oneChar;
                if (i < uri.Length)
                    oneChar = ((key[i]) ^ (uri[i])).ToString();
                else
                    oneChar = ((key[i]) ^ 70).ToString();
                encryptedBytes.Append((oneChar.Last()).ToString());
            }
            return encryptedBytes.ToString();
        }

        private string EncodeDate(DateTime date)
        {
            // Ticks are XOR-ed with TrialKey and the eight BitConverter bytes are Base64-encoded.
            // The DateTime Kind is not kept, so callers store UtcNow and compare against UtcNow.
            return Convert.ToBase64String(BitConverter.GetBytes(date.Ticks ^ TrialKey));
        }

        /// <summary>
        ///  Метод для розшифровування дати
        /// </summary>
        /// <param name="encoded"></param>
        /// <returns></returns>
        private DateTime? DecodeDate(string encoded)
        {
            // Returns null for empty input, invalid Base64, fewer than eight bytes or ticks
            // outside the DateTime range, because all of these throw inside the try.
            if (string.IsNullOrEmpty(encoded)) return null;
            try
            {

                byte[] bytes = Convert.FromBase64String(encoded);
                long xor = BitConverter.ToInt64(bytes, 0);
                var ticks = xor ^ TrialKey;
                return new DateTime(ticks);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Перевірка відповідності шифру адресі магазину
        /// </summary>
        private bool DecodeStore(char[] keys, string URI, string suffix)
        {
            // The cleaned URL is the key, and the date suffix plus a product name is XOR-ed
            // against it. The resulting digits must equal the serial remainder,
            // case-insensitively. The short product name is tried first, then the full name.
            if (DecodeBase64(keys,
                    (suffix + PluginLog.SystemName2).ToCharArray())
                .Equals(URI, StringComparison.InvariantCultureIgnoreCase))
                return true;

            if (DecodeBase64(keys,
                    (suffix + PluginLog.SystemName2All).ToCharArray())//з повною назвою плагіну
                .Equals(URI, StringComparison.InvariantCultureIgnoreCase))
                return true;

            return false;
        }

        /// <summary>
        /// Видаляє файл ліцензії
        /// </summary>
        private void DeleteFile()
        {
            // Clearing errors here discards anything recorded earlier in the same refresh. A
            // failed delete adds the only remaining error.
            _errors.Clear();
            string filePath = GetFilePath();
            try
            {
                if (_FileProvider.FileExists(filePath))
                    _FileProvider.DeleteFile(filePath);
            }
            catch (Exception ex)
            {
                _errors.Add($"Failed to delete file: {filePath}\n{ex.Message}");
            }
        }

        /// <summary>
        /// Отримання шляху
        /// </summary>
        private string GetFilePath()
        {

            // The folder and file name are joined with no separator added before mapping to a
            // physical path.
            return _FileProvider.MapPath(PluginLog.Folder + _productLicenceFile);
        }

        /// <summary>
        /// Prefers the cached licence file. An unreadable or unparsable file falls through to the
        /// server request. A file containing JSON "null" deserialises to null and is returned
        /// as-is, without a server request.
        /// </summary>
        private async Task<ProofFile?> GetProof(string serialnumber)
        {
            string filePath = GetFilePath();
            _debug!.AppendLine($"Поиск файла licence {filePath}");
            if (_FileProvider.FileExists(filePath))
            {
                _debug!.AppendLine("* * * * * Something like a file");
                try
                {
                    return JsonConvert.DeserializeObject<ProofFile>(await _FileProvider.ReadAllTextAsync(filePath, Encoding.UTF8));
                }
                catch (Exception ex)
                {
                    _debug!.AppendLine($"¡Помилка читання файлу ліцензії. Exception: {ex.Message}");
                    _errors.Add($"license file reading error: {filePath}\n{ex.Message}");
                }
            }
            _debug!.AppendLine("НЕМАЄ файлу ліцензії - запитуємо із сервера реєстрації");
            try
            {
                using var client = EngineContext.Current.Resolve<IHttpClientFactory>().CreateClient(NopHttpDefaults.DefaultHttpClient);
                client.Timeout = TimeSpan.FromSeconds(15);

                // StoreUrl is whatever _store holds after serial matching: the matched cleaned
                // URL, the cleaned host, or for "rr" serials the first store's raw URL.
                var json = JsonConvert.SerializeObject(new ValidationRequest
                {
                    SerialNumber = serialnumber,
                    StoreUrl = _store,
                    ProductSysName = PluginLog.SystemName2
                });
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                _debug!.AppendLine($"URL: {_validationRemote}TestData/Validate");
                _debug!.AppendLine($"BODY: {json}");

                var response = await client.PostAsync($"{_validationRemote}TestData/Validate", content);
                _debug!.AppendLine($"response.IsSuccessStatusCode={response.IsSuccessStatusCode}");
                if (!response.IsSuccessStatusCode)
                {
                    var errorText = await response.Content.ReadAsStringAsync();
                    _debug!.AppendLine($"Response: {errorText}");

                    var err = JsonConvert.DeserializeObject<ValidationError>(errorText);
                    _errors.Add($"Validation failed: {response.StatusCode} - {err?.Error}");
                    return null;
                }
                var respText = await response.Content.ReadAsStringAsync();
                _debug!.AppendLine($"BODY: {respText}");

                var result = JsonConvert.DeserializeObject<ValidationResponse>(respText);
                if (!(result?.Success == true))
                {
                    _debug!.AppendLine($"result.Success=false");
                    _errors.Add($"Validation failed: {respText}");
                    return null;
                }
                var proof = new ProofFile
                {
                    Signature = result.Signature,
                    PublicKey = result.PublicKey,
                    Timestamp = result.Timestamp
                };

                var output = JsonConvert.SerializeObject(proof, Formatting.Indented);
                // Persisting the proof lets later refreshes skip the network. If the write throws,
                // the catch block returns null even though the server accepted the serial.
                await _FileProvider.WriteAllTextAsync(filePath, output, Encoding.UTF8);
                _debug!.AppendLine($"Сохранения proof={output}");
                return proof;
            }
            catch (Exception ex)
            {
                _debug!.AppendLine($"Exception: {ex.Message}");
                _errors.Add($"Validation request failed: {ex.Message}");
            }
            return null;
        }

        private bool VerifyLicense(ProofFile proof, string licNum)
        {
            try
            {
                // The signed message is the serial, a pipe, and the timestamp in round-trip "O"
                // format. After the JSON round trip the timestamp must format identically,
                // including its Kind suffix, or verification fails.
                var message = $"{licNum}|{proof.Timestamp.ToString("O", CultureInfo.InvariantCulture)}";
                using var rsa = RSA.Create();
                rsa.ImportFromPem(proof.PublicKey);
                var sig = Convert.FromBase64String(proof.Signature);
                var _data = Encoding.UTF8.GetBytes(message);

                // Checks an RSA PKCS#1 v1.5 signature over the UTF-8 message with SHA-256, using
                // the key supplied inside the proof.
                return rsa.VerifyData(_data, sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
            catch (Exception e)
            {
                // A malformed PEM or Base64 signature throws during import or decoding. It is
                // reported as a plain verification failure with the message recorded.
                _errors.Add($"Validation exception: {e.Message}");
                return false;
            }
        }


        /// <summary>
        /// Записує в журнал попередження про стан ліцензії
        /// </summary>
        public async Task WriteToLogAsync()
        {
            // Always writes a warning, including the empty message returned when the status is
            // Registered. It may trigger a full refresh through GetLicenseStatusAsync.
            ILogger logger = EngineContext.Current.Resolve<ILogger>();
            var mesage = await GetMessageAboutLicenceAsync();
            await logger.WarningAsync(mesage);
        }

        #endregion
    }
}
