/*
 * Defines two dictionary kinds, Panels (0) and CustomBackgroundItems (1).
 */
namespace Crestron.Utilities.DictionaryComparer
{
    public enum AppDictionary
    {
        Panels,
        CustomBackgroundItems        
    }
}
