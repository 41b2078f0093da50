using System;
using System.Collections.Generic;
using MideLor.debug;

namespace MideLor.fonts
{
    /// <summary>
    /// Registry of the icon font modules. An icon key such as "fas-home" names its module by the
    /// part before the first "-" (the module's FontPrefix), and the whole key is looked up in that
    /// module's icon table.
    /// </summary>
    public static class CoreIconize
    {
        private static readonly object Module_Lock = new object();

        private static readonly List<CoreIconModule> Module_List = new List<CoreIconModule>();

        /// <summary>
        /// Registers the Font Awesome (solid, regular, brands) and Material Design modules once;
        /// later calls keep the list as it is.
        /// </summary>
        public static void Init()
        {
            CoreLog.debug("CoreIconize Init");
            try
            {
                lock (Module_Lock)
                {
                    if (Module_List.Count > 0)
                    {
                        return;
                    }
                    Module_List.Add(new FontAwesomeSolidModule());
                    Module_List.Add(new FontAwesomeRegularModule());
                    Module_List.Add(new FontAwesomeBrandsModule());
                    Module_List.Add(new MaterialDesignIconsModule());
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        /// <summary>
        /// Returns the glyph and its module for an icon key, or null for an empty key, an unknown
        /// prefix or a name the module doesn't know. A view drawn before Init registers the modules
        /// itself.
        /// </summary>
        public static CoreIcon FindIconForKey(string Icon_Key)
        {
            if (string.IsNullOrWhiteSpace(Icon_Key))
            {
                return null;
            }

            if (Module_List.Count == 0)
            {
                Init();
            }

            int Prefix_End = Icon_Key.IndexOf('-');
            if (Prefix_End <= 0)
            {
                return null;
            }
            string Prefix = Icon_Key.Substring(0, Prefix_End);

            lock (Module_Lock)
            {
                foreach (CoreIconModule Module in Module_List)
                {
                    if (Module.FontPrefix == Prefix && Module.HasIcon(Icon_Key))
                    {
                        return new CoreIcon(Module.GetIcon(Icon_Key), Module);
                    }
                }
            }

            CoreLog.debug("CoreIconize FindIconForKey unknown icon " + Icon_Key);
            return null;
        }
    }
}
