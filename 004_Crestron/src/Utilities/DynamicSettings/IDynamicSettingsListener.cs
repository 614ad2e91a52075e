/*
 * Lets consumers register a callback that receives changed settings as a read-only
 * string-to-string dictionary.
 */
using System;
using System.Collections.Generic;

namespace Crestron.Utilities.DynamicSettings
{
    public interface IDynamicSettingsListener
    {
        void RegisterConsumer(EventHandler<IReadOnlyDictionary<string, string>> settingChangedCallback);
    }
}
