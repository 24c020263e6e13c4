/*
 * Implements the settings contract, keeping only the data folder and logger from its constructor
 * arguments. The hidden auto-start flag is read from settings.json in that folder on every call,
 * so edits apply without a restart; a missing file, unreadable JSON or absent key gives false. The
 * screensaver flag is a plain in-memory property.
 */
using IxtelinSequoia.ILogger;
using IxtelinSequoia.ISequoiaSettingManager;
using Microsoft.Extensions.Configuration;
using System;
using System.IO;

namespace IxtelinSequoia.SequoiaSettingManager
{
    public class SettingManager : ISettingManager
    {
        private readonly string _localDataDir;
        private readonly ISequoiaLogger? _logger;

        public SettingManager(string exePath, string screenSaverExePath, Version currentVersion, string localDataDir, string localCoverDomain, string? webServiceDomain, ISequoiaLogger? logger)
        {
            _localDataDir = localDataDir;
            _logger = logger;
        }

        public bool IsRunAsScreenSaver { get; set; }

        public bool GetIsAutoStartByHiden()
        {
            string settingsFile = Path.Combine(_localDataDir, "settings.json");
            if (!File.Exists(settingsFile))
            {
                return false;
            }

            try
            {
                return new ConfigurationBuilder().AddJsonFile(settingsFile).Build().GetValue<bool>("IsAutoStartByHiden");
            }
            catch (Exception ex)
            {
                _logger?.Warn(ex, $"Read {settingsFile} failed.");
                return false;
            }
        }
    }
}
