/*
 * Enums for a client build's release stage, operating system and distribution channel.
 */
namespace CyviTra.Servers.Common
{

    public enum ClientBuildType
    {

        Uncompiled,
        
        Dev,
        
        Alpha,
        
        Beta,
        
        Production, 

        /// <summary>
        /// The internal test channel a user can switch to from the update button.
        /// </summary>
        InternalBeta,
        
        /// <summary>
        /// Set to -1, so the default value 0 means Uncompiled, not Unknown.
        /// </summary>
        Unknown = -1,

        // The same stages under the names the about view uses.
        Release = Production,

        Debug = Dev

    }

    public enum ClientPlatform
    {

        Unknown = 0,
        
        Windows,
        
        MacOS,

        Mac = MacOS
        
    }

    public enum ClientDistributor
    {

        Unknown = 0,
        
        Native,
        
        Steam,

        GitHub,

        MicrosoftStore

    }
    
}
