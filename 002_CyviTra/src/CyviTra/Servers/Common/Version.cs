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
        /// Set to -1, so the default value 0 means Uncompiled, not Unknown.
        /// </summary>
        Unknown = -1

    }

    public enum ClientPlatform
    {

        Unknown = 0,
        
        Windows,
        
        MacOS
        
    }

    public enum ClientDistributor
    {

        Unknown = 0,
        
        Native,
        
        Steam

    }
    
}
