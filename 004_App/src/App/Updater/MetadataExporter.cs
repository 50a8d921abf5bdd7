/*
 * Reads two assemblies' metadata with Mono.Cecil, without loading them for execution. It collects
 * two kinds of type: communication engine subclasses and IDeviceLogic implementations. For each
 * one, GetAssemblyFieldFromTypeDefinition pulls the descriptive fields from its registration
 * attribute. The two lists are written as JSON to FDTD.json in the current working directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Newtonsoft.Json.Linq;

namespace App.Updater;

public static class MetadataExporter
{
    public static void ExportAssemblies(string dir)
    {
        // Load the main dll and the comms engine dll
        string mainDLL = Path.Combine(dir, "CyviTra.Common.dll");
        // Both files are checked before either is read; the failing path is printed and then an
        // exception is thrown.
        if (!File.Exists(mainDLL))
        {
            Console.WriteLine(mainDLL);
            throw new Exception("Error: path to the main game executable invalid!");
        }

        string commsDLL = Path.Combine(dir, "CyviTra.Servers.CommsEngine.dll");
        if (!File.Exists(commsDLL))
        {
            Console.WriteLine(commsDLL);
            throw new Exception("Error: path to the comms engine dll is invalid!");
        }

        using var mainAssembly = AssemblyDefinition.ReadAssembly(mainDLL);
        using var commsAssembly = AssemblyDefinition.ReadAssembly(commsDLL);

        // Cecil's GetTypes includes nested types, so those are scanned too, and types from both
        // assemblies are searched together.
        List<TypeDefinition> typesToSearch = mainAssembly.MainModule.GetTypes().ToList();
        typesToSearch.AddRange(commsAssembly.MainModule.GetTypes());

        JObject assemblyDefs = new();
        JArray comms = new();
        JArray device_overrides = new();
        int nCom = 0, nOver = 0;
        foreach (var type in typesToSearch)
        {
            if (type.BaseType != null)
            {
                // Only the direct base type is compared, by name. Generic bases carry an arity
                // suffix in their Cecil name, hence the StartsWith check, and a class that derives
                // through an intermediate subclass is not matched. Types named starting with
                // "Dummy" are left out.
                if (type.BaseType.Name == "CommunicationEngine" || (type.BaseType.IsGenericInstance && type.BaseType.Name.StartsWith("CommunicationEngine")))
                {
                    if (!type.Name.StartsWith("Dummy"))
                    {
                        JObject comm = new();
                        // Fields missing from the registration attribute stay null and are written
                        // as JSON nulls.
                        GetAssemblyFieldFromTypeDefinition(type, out var configName, out var longConfigName, out var description, out var deps, out var version, out var author);
                        comm.Add("Name", configName);
                        comm.Add("LongName", longConfigName);
                        comm.Add("Description", description);
                        comm.Add("Dependencies", new JArray(deps));
                        comm.Add("Version", version);
                        comm.Add("Author", author);
                        comms.Add(comm);
                        nCom++;
                    }
                }
                // Only interfaces declared directly on the type are checked, by name. A type can
                // also be added to the engine list above if it matches both tests.
                if (type.HasInterfaces && !type.IsInterface && type.Interfaces.Any(iface => iface.InterfaceType.Name == "IDeviceLogic"))
                {
                    var overrideJSON = new JObject();
                    GetAssemblyFieldFromTypeDefinition(type, out var configName, out var longConfigName, out var description, out var deps, out var version, out var author);
                    overrideJSON.Add("Name", configName);
                    overrideJSON.Add("LongName", longConfigName);
                    overrideJSON.Add("Description", description);
                    var buttonDict = new JObject();
                    // Properties are walked, and each ButtonAttribute with at least two
                    // constructor arguments adds a name-to-explanation pair. A second button with
                    // the same name makes JObject.Add throw.
                    foreach (var meth in type.Properties)
                    {
                        foreach (var attribute in meth.CustomAttributes)
                        {
                            if (attribute.AttributeType.Name == "ButtonAttribute" && attribute.ConstructorArguments.Count > 1)
                            {
                                string buttonName = attribute.ConstructorArguments[0].Value.ToString();
                                string buttonExplanation = attribute.ConstructorArguments[1].Value.ToString();
                                buttonDict.Add(buttonName, buttonExplanation);
                            }
                        }
                    }
                    overrideJSON.Add("Buttons", buttonDict);
                    device_overrides.Add(overrideJSON);
                    nOver++;
                }
            }
        }
        assemblyDefs.Add("CommunicationEngine", comms);
        assemblyDefs.Add("DeviceHandle", device_overrides);
        Console.WriteLine("Done exporting " + nCom + " engines, " + nOver + " device handles");
        // The relative file name is resolved against the current working directory, not dir, and
        // any existing file there is overwritten.
        File.WriteAllText("FDTD.json", assemblyDefs.ToString());
    }

    /// <summary>
    /// Only named field assignments on the two registration attributes are read, not constructor
    /// arguments or properties. If a type carries both attributes, a field set in the later one
    /// overwrites the earlier value. A null Dependencies value becomes an empty array, and each
    /// dependency is otherwise turned into text with ToString.
    /// </summary>
    private static void GetAssemblyFieldFromTypeDefinition(TypeDefinition typeDef, out string configName, out string longConfigName, out string description, out string[] deps, out string version, out string author)
    {
        configName = null;
        longConfigName = null;
        description = null;
        deps = null;
        version = null;
        author = null;
        foreach (var attribute in typeDef.CustomAttributes)
        {
            string name = attribute.AttributeType.Name;
            if (name == "AssemblyRegisterEngineAttribute" || name == "AssemblyRegisterDeviceOverrideEngineAttribute")
            {
                foreach (var fields in attribute.Fields)
                {
                    if (fields.Name == "Name") configName = (string)fields.Argument.Value;
                    else if (fields.Name == "LongName") longConfigName = (string)fields.Argument.Value;
                    else if (fields.Name == "Description") description = (string)fields.Argument.Value;
                    else if (fields.Name == "Dependencies") deps = fields.Argument.Value is null ? [] : ((CustomAttributeArgument[])fields.Argument.Value).Select(e => e.Value.ToString()).ToArray();
                    else if (fields.Name == "Version") version = (string)fields.Argument.Value;
                    else if (fields.Name == "Author") author = (string)fields.Argument.Value;
                }
            }
        }
    }
}
