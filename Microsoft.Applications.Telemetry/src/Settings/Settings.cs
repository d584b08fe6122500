namespace Microsoft.Applications.Telemetry.Settings
{
    using System;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Microsoft.Applications.Telemetry.External;
    using Microsoft.Applications.Telemetry;
    using System.Reflection;

    /// <summary>
    /// Configuration key for the field
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    class ConfigurationKey : Attribute
    {
        /// <summary>
        /// Creates a configuration ke
        /// </summary>
        /// <param name="keyNames">An array of key names</param>
        public ConfigurationKey(params String[] keyNames)
        {
            // Key always returns Keys[0], so at least one key is required.
            Preconditions.IsTrue(keyNames.Length > 0, "At least one key must have been supplied.");
            Keys = keyNames;
        }

        /// <summary>
        /// Additional non-default keys that can be used to inject the setting. Can be null.
        /// </summary>
        public String[] AlternateKeys { get; set; }

        /// <summary>
        /// One or more keys that could be used to inject the setting
        /// </summary>
        public String[] Keys { get; private set; }

        /// <summary>
        /// Key name
        /// </summary>
        public String Key
        {
            get
            {
                return Keys[0];
            }
        }
    }

    /// <summary>
    /// Optional configuration key for the field
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    class OptionalConfigurationKey : ConfigurationKey
    {
        /// <summary>
        /// Creates OptionalConfigurationKey
        /// </summary>
        /// <param name="keyNames">An array of key names</param>
        public OptionalConfigurationKey(params String[] keyNames) : base(keyNames) { }
    }


    /// <summary>
    /// Mandatory configuration key for the field
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    class MandatoryConfigurationKey : ConfigurationKey
    {
        /// <summary>
        /// Creates MandatoryConfigurationKey
        /// </summary>
        /// <param name="keyNames">An array of key names</param>
        public MandatoryConfigurationKey(params String[] keyNames) : base(keyNames) { }
    }

    /// <summary>
    /// Helper class to inject settings using a proivider delegate and configuration keys specified by the fields
    /// </summary>
    class SettingsInjector
    {
        private readonly String _namespaceIdentifier;


        /// <summary>
        /// Creates an injector
        /// </summary>
        /// <param name="namespaceIdentifier">A namespace to prepend to the provided configuration key names</param>
        public SettingsInjector(String namespaceIdentifier = "")
        {
            // The prefix is prepended to every key, so "A." turns key "B" into "A.B".
            _namespaceIdentifier = namespaceIdentifier;
        }

        /// <summary>
        /// Injects setting into the builder using the provided data provider
        /// </summary>
        /// <param name="provider">Provider that accepts a key name and retrieves a string value for a settings</param>
        /// <param name="builder">Builder to inject the setting into</param>
        /// <returns>Settings builder with fields injected from the provider</returns>
        public TelemetryManagerSettingsBuilder InjectSettings(Func<String, String> provider, TelemetryManagerSettingsBuilder builder)
        {
            // Mandatory keys are read first, so a missing one throws before any optional field is
            // set. Attribute lookups also match derived attribute types, so the last pass revisits
            // fields already handled.
            InjectSettings(provider, typeof(MandatoryConfigurationKey), builder);
            InjectSettings(provider, typeof(OptionalConfigurationKey), builder);
            InjectSettings(provider, typeof(ConfigurationKey), builder);
            return builder;
        }
        

        /// <summary>
        /// Helper function for generating the field name that will be used in nameof() to retrieve the name
        /// Note that nameof() isn't available on C# 4.0, so this hack is here
        /// 
        /// Renames the field to a property
        /// replaceMethodNameWithFieldName -&gt; ReplaceMethodNameWithFieldName
        /// </summary>
        /// <param name="name">Name of field to translate into a property</param>
        /// <returns>Property string</returns>
        internal static String PrepareFieldName(String name)
        {
            // Drops the first character and uppercases the next, so "_maxRetries" becomes
            // "MaxRetries". Names need at least two characters, and the builder must expose a
            // public settable property with the result.
            var substring = name.Substring(1); // remove first letter
            return Char.ToUpper(substring[0]) + substring.Substring(1);
        }

        private void InjectSettings(Func<String, String> provider, Type settingType, TelemetryManagerSettingsBuilder settingsBuilder)
        {
            var fieldInfos = typeof(TelemetryManagerSettings).GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public)
                .Where(prop => Attribute.IsDefined(prop, settingType)).ToList();
            foreach (var fieldInfo in fieldInfos)
            {
                var keyConfigAttribute = fieldInfo.GetCustomAttribute(settingType) as ConfigurationKey;
                if (keyConfigAttribute != null)
                {
                    string[] injectionParams;
                    if (RetrieveInjectionParameters(provider, keyConfigAttribute, out injectionParams))
                    {
                        String name = PrepareFieldName(fieldInfo.Name);
                        object[] objArgs = ConvertFields(fieldInfo, injectionParams);
                        settingsBuilder.GetType().InvokeMember(name, BindingFlags.SetProperty | BindingFlags.Instance | BindingFlags.Public, Type.DefaultBinder, settingsBuilder, objArgs);
                    }
                }
            }
        }

        private Boolean RetrieveInjectionParameters(Func<String, String> provider, ConfigurationKey configKeyAttribute, out string[] args)
        {
            // Exact type match, so the base ConfigurationKey is treated like an optional key.
            var mandatory = configKeyAttribute.GetType() == typeof(MandatoryConfigurationKey);
            Boolean succeeded = true;
            args = new String[configKeyAttribute.Keys.Length];
            for (int i = 0; i < configKeyAttribute.Keys.Length; i++)
            {
                String key = _namespaceIdentifier + configKeyAttribute.Keys[i];
                String provided = provider(key);
                if (mandatory)
                {
                    // All mandatory keys must be present; a missing one fails the precondition.
                    args[i] = Preconditions.IsNotNull(provided, "Value of mandatory configuration \"{0}\" must be supplied", key);
                }
                else if (provided == null)
                {
                    // For optional keys, the first missing key abandons all primary keys.
                    succeeded = false;
                    break;
                }
                else
                {
                    args[i] = provided;
                }
            }
            // The first alternate key that has a value wins, and it replaces the arguments with
            // that single value.
            if (!succeeded && configKeyAttribute.AlternateKeys != null) 
            {
                // Some alternate keys are there, try with them
                args = new String[1];
                for (int i = 0; i < configKeyAttribute.AlternateKeys.Length; i++)
                {
                    String key = _namespaceIdentifier + configKeyAttribute.AlternateKeys[i];
                    String provided = provider(key);
                    if (provided != null)
                    {
                        // Atleast one of the alternate key seems to be present, use it.
                        args[0] = provided;
                        succeeded = true;
                        break;
                    }
                }
            }
            return succeeded;
        }

        /// <summary>
        /// String, primitive and TimeSpan fields use only the first value. TimeSpan text is read as
        /// milliseconds, so "1500" becomes 1.5 s. Parsing follows the current culture. Other types
        /// are built through a constructor that takes all supplied strings.
        /// </summary>
        private object[] ConvertFields(FieldInfo fieldInfo, string[] stringArgs)
        {
            object[] objArgs = new object[stringArgs.Length];
            if (fieldInfo.FieldType == typeof(String))
            {
                objArgs[0] = stringArgs[0];
            } 
            else if (fieldInfo.FieldType.IsPrimitive)
            {
               objArgs[0] = Convert.ChangeType(stringArgs[0], fieldInfo.FieldType);  
            }
            else if (fieldInfo.FieldType == typeof (TimeSpan))
            {
                objArgs[0] = TimeSpan.FromMilliseconds(Double.Parse(stringArgs[0]));
            }
            else
            {
                // For anything else, try and use a constructor
                var obj = Activator.CreateInstance(fieldInfo.FieldType, (Object [])stringArgs);
                return new object[] { obj };
            }
            return objArgs;
        }
    }
}
