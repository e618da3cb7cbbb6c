/*
 * Supplies fixed plugin-wide values through IGeneralConstantsService: a license module id, release
 * version and type, project name, an error-reporting DSN, a log endpoint and a user PIN, each
 * returned as a constant.
 */
using System;
using Plugin.Sdk.Interfaces;

namespace Plugin.App.Services {
    public sealed class GeneralConstantsService : IGeneralConstantsService {
        public const int PluginLicense = 21016318;
        public const string Version = "0.1.1.46";
        public int PluginLicenseModuleId => PluginLicense;
        public string IikoUserPin => "<USER_PIN>";
        public string ReleaseVersion => Version;
        public string SentryDsn => "https://<SENTRY_KEY>@sentry.vendor.example/99";
        public string ElkUrl => "https://logs.vendor.example";
        public string ProjectName => "iiko-zanoza";
        public string ReleaseType => "official";
    }
}
