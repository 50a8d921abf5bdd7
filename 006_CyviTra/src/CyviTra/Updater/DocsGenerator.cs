/*
 * Builds the scripting documentation data by reading two compiled assemblies with Mono.Cecil,
 * without loading them, and scanning every type in both for script commands and events.
 * GenerateDocs checks that both DLLs exist, merges their type lists, sorts each type by the name
 * of its base type, and calls GatherDocs to read each match's doc attribute. Event entries also
 * collect VariableAttribute name and description pairs from nested event-data types. The result is
 * one JSON object with "commands" and "events" arrays, written to ScriptDocs.txt in the current
 * working directory.
 */
using Mono.Cecil;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CyviTra.Updater
{
    internal class DocsGenerator
    {

        /// <summary>
        /// Both paths climb four levels above the running executable's directory, so they only
        /// resolve when the updater runs from its build output folder inside the source tree; a
        /// missing DLL makes GenerateDocs throw.
        /// </summary>
        private static string CyviTraDLLPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "CyviTra", "bin", "Pro", "win-x86", "CyviTra.dll");
        private static string CoyoteScriptDLLPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "CoyoteScript", "CoyoteScript", "bin", "Release", "CoyoteScriptLib.dll");


        public static void GenerateDocs()
        {
            var CyviTraDLLFile = new FileInfo(CyviTraDLLPath);
            var CoyoteScriptDLLFile = new FileInfo(CoyoteScriptDLLPath);
            if (!File.Exists(CyviTraDLLFile.FullName))
            {
                // Unable to find a CyviTra DLL file!
                Console.WriteLine(CyviTraDLLFile.FullName);
                throw new Exception("Unable to locate CyviTra DLL to generate docs with!");
            }
            if (!File.Exists(CoyoteScriptDLLFile.FullName))
            {
                // Unable to find a CoyoteScript DLL file!
                Console.WriteLine(CoyoteScriptDLLFile.FullName);
                throw new Exception("Unable to locate CoyoteScript DLL to generate docs with!");
            }
            // The using declarations keep both readers open until the method ends, after the loop
            // has finished reading from their types.
            using var CyviTraAssembly = AssemblyDefinition.ReadAssembly(CyviTraDLLFile.FullName);
            using var CoyoteScriptAssembly = AssemblyDefinition.ReadAssembly(CoyoteScriptDLLFile.FullName);
            // GetTypes also returns nested types, so command and event classes declared inside
            // other classes are found too.
            var CyviTraTypes = CyviTraAssembly.MainModule.GetTypes().ToList();
            CyviTraTypes.AddRange(CoyoteScriptAssembly.MainModule.GetTypes());

            var docsData = new JObject();
            var commands = new JArray();
            var events = new JArray();
            int commandCount = 0;
            int eventCount = 0;
            foreach (TypeDefinition type in CyviTraTypes)
            {
                if (type.BaseType != null)
                {
                    // A plain subclass has the base name "CoyoteCommand"; a subclass of the
                    // generic form has a generic-instance base whose Cecil name carries the arity
                    // suffix, such as "CoyoteCommand`1", hence the StartsWith test.
                    if (type.BaseType.Name == "CoyoteCommand" || (type.BaseType.IsGenericInstance && type.BaseType.Name.StartsWith("CoyoteCommand")))
                    {
                        // it's a command (hopefully)
                        
                        if (!type.Name.StartsWith("CoyoteCommand`"))
                        {
                            var thisCommand = new JObject();
                            var cName = "none";
                            var cDesc = "none";
                            var cSyntax = "none";
                            // GatherDocs resets all three outputs to null, so the "none" initial
                            // values never survive; a type without a doc attribute, or one that
                            // omits a field, is written with JSON null for it.
                            GatherDocs(type, out cName, out cDesc, out cSyntax);
                            thisCommand.Add("Name", cName);
                            thisCommand.Add("Description", cDesc);
                            thisCommand.Add("Syntax", cSyntax);

                            commands.Add(thisCommand);

                            commandCount += 1;
                        }

                    }
                    if (type.BaseType.Name == "CoyoteEvent" || (type.BaseType.IsGenericInstance && type.BaseType.Name.StartsWith("CoyoteEvent")))
                    {
                        // it's a event (hopefully)

                        if (!type.Name.StartsWith("CoyoteEvent`"))
                        {
                            var thisEvent = new JObject();
                            var cName = "none";
                            var cDesc = "none";
                            var cSyntax = "none";
                            GatherDocs(type, out cName, out cDesc, out cSyntax);
                            thisEvent.Add("Name", cName);
                            thisEvent.Add("Description", cDesc);
                            thisEvent.Add("Syntax", cSyntax);

                            var variables = new JObject();
                            foreach (var nested in type.NestedTypes)
                            {
                                // Only nested classes deriving directly from CoyoteEventData
                                // contribute variables; deeper inheritance is not followed.
                                if (nested.BaseType?.Name == "CoyoteEventData")
                                {

                                    foreach (var prop in nested.Properties)
                                    {
                                        foreach (var propAttribute in prop.CustomAttributes)
                                        {
                                            // The attribute needs at least two constructor
                                            // arguments: the first becomes the variable name and
                                            // the second its description; named arguments are
                                            // ignored.
                                            if (propAttribute.AttributeType.Name == "VariableAttribute" && propAttribute.ConstructorArguments.Count() > 1)
                                            {
                                                var pName = propAttribute.ConstructorArguments[0].Value.ToString();
                                                var pDesc = propAttribute.ConstructorArguments[1].Value.ToString();
                                                // JObject.Add throws on a name already present, so
                                                // two variables with the same name in one event
                                                // abort the whole generation.
                                                variables.Add(pName, pDesc);
                                            }
                                        }
                                    }
                                }
                            }
                            thisEvent.Add("Variables", variables);

                            events.Add(thisEvent);

                            eventCount += 1;
                        }

                    }
                }
            }
            docsData.Add("commands", commands);
            docsData.Add("events", events);
            Console.WriteLine("Created scripting documentation data from " + commandCount + " commands and " + eventCount + " events.");
            File.WriteAllText("ScriptDocs.txt", docsData.ToString());
        }

        /// <summary>
        /// Reads only named field arguments of a CommandDocAttribute or EventDocAttribute, as in
        /// CommandDoc(Name = "x"); constructor arguments and property assignments are not seen.
        /// Either attribute works on either kind of type, later matching attributes overwrite
        /// earlier values, and a non-string value makes the cast throw.
        /// </summary>
        static void GatherDocs(TypeDefinition type, out string name, out string description, out string syntax)
        {
            name = null;
            description = null;
            syntax = null;
            foreach (var attribute in type.CustomAttributes)
            {
                string aName = attribute.AttributeType.Name;
                if (aName == "CommandDocAttribute" || aName == "EventDocAttribute")
                {
                    foreach (var namedArgument in attribute.Fields)
                    {
                        if (namedArgument.Name == "Name")
                        {
                            name = (string)namedArgument.Argument.Value;
                        }
                        else if (namedArgument.Name == "Description")
                        {
                            description = (string)namedArgument.Argument.Value;
                        }
                        else if (namedArgument.Name == "Syntax")
                        {
                            syntax = (string)namedArgument.Argument.Value;
                        }
                    }
                }
            }
        }
    }
}
