/*
 * Empty model type with only a parameterless constructor.
 */
using Avalonia;

namespace Views
{
    public class PlaceholderModel
    {
        public PlaceholderModel() { }
    }
}
