/*
 * Names a modifier class and its settings type. The attribute is not inherited, so each concrete
 * modifier class needs its own.
 */
using System.Reflection;

namespace CyviTra.Modifiers
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    [Obfuscation(Exclude = true)]
    public class ModifierAttribute : Attribute
    {
        public string Name;

        public string Description;

        public Type SettingsType;
    }
}
