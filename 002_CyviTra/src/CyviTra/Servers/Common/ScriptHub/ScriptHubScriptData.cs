/*
 * Holds one community-hub script record as plain public fields that Newtonsoft.Json fills and
 * writes by name.
 */
#pragma warning disable 649

using System;
using System.Reflection;
using Newtonsoft.Json;

namespace CyviTra.Servers.Common.ScriptHub
{
    
    [Obfuscation(Exclude = true)]
    public class ScriptHubScriptData
    {
        
        public string? ID;
        public string? Title;
        public string? Description;
        public string? Script;
        public int Version;
        public int CyviTraBuild;
        public int? Verified, WebAccess, FileAccess;
        public string? Author;
        public DateTime Date;
        public int? Downloads;
        public string? URL, Slug;
        public string[]? Categories, Tags;
        
        public bool Local;
        
        /// <summary>
        /// Marked JsonIgnore, so deserializing never fills it and serializing never writes it.
        /// </summary>
        [JsonIgnore] public string? PrettyName;    
    }
    
}
