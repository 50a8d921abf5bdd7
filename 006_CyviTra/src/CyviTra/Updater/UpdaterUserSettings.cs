using System;
using System.Linq;

namespace CyviTra.Updater
{
    /// <summary>
    /// A class used to store user settings relevant to the auto update process.
    /// This class is designed for static use, usually storing and retrieving settings from another outside class.
    /// </summary>
    public class UpdaterUserSettings
    {       
        static public UpdaterUserSettings Instance;


        /// <summary>
        /// Used by the updater to decide whether to get beta versions or not.
        /// </summary>
        public Func<bool> GetBetaUpdates;
        
        /// <summary>
        /// Used by the updater to decide whether to auto update or notify the user on update or not.
        /// </summary>
        public Func<bool> GetAutoUpdate;

        /// <summary>
        /// Used by the updater to check if it can properly check what settings are set.
        /// </summary>
        public Func<bool> HasLoadedSettings;

        public Func<string> GetDataCollectionID;

        public UpdaterUserSettings()
        {
            Instance = this;
        }
    }
}
