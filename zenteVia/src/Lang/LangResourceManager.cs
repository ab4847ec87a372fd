/*
 * Serves localized strings by finding a per-culture resource class through reflection, and falls
 * back to the application's generated resource manager. Initialize must run first. On its first
 * call it captures the generated manager as the fallback and plugs this instance into the
 * generated Properties.Resources class, so the generated string accessors then land in GetString.
 * It also picks a culture from the OS language, unless a registry setting forces English, and
 * applies that culture to the calling thread. Each GetString then walks from the requested culture
 * toward its parents and reads the static ResourceManager of the first matching class.
 */
namespace zenteVia.Lang
{
    using System;
    using System.Reflection;
    using System.Resources;
    using System.Threading;

    /// <summary>
    /// Replaces the generated Properties.Resources manager and serves text from per-culture classes
    /// named zenteVia.Lang.&lt;culture&gt;.Resources. It falls back to the replaced manager.
    /// </summary>
    internal class LangResourceManager : ResourceManager
    {
        /// <summary>
        /// Compared with the thread's two-letter UI language code in DefaultMessage.
        /// </summary>
        public static string DefaultLang = "en";
        public static string DefaultCultureName = "en-US";
        /// <summary>
        /// Label returned by getSWLang. Initialize overwrites it only when the OS language matches
        /// a case; otherwise it keeps its previous value, which starts as english.
        /// </summary>
        private static string m_CurSWLang = "english";
        /// <summary>
        /// Set after the first Initialize pass, so the reflection swap of the generated manager
        /// runs only once per instance.
        /// </summary>
        private bool init;
        /// <summary>
        /// Fallback manager captured from the generated class before that class is redirected. It
        /// stays null until Initialize succeeds, and until then lookups return null when no
        /// per-culture class has the string.
        /// </summary>
        private ResourceManager defaultRes;
        private static LangResourceManager instance;

        public ResourceManager DefaultResourceManager
        {
            get { return this.defaultRes; }
            set { this.defaultRes = value; }
        }

        /// <summary>
        /// Culture name last applied by Initialize; a later call repeats the language selection
        /// only when the thread's UI culture name differs from it.
        /// </summary>
        private string m_LastUICultureName = "";

        /// <summary>
        /// default contructor.
        /// </summary>
        public LangResourceManager() : base()
        {
            // Gives the inherited ResourceSets table an empty instance, since this manager is
            // built with no base name or assembly and all lookups go through the overrides below.
            this.ResourceSets = new System.Collections.Hashtable();
        }

        /// <summary>
        /// Both overrides pass passCulture false, so the chosen manager looks the name up with the
        /// thread's UI culture rather than with a supplied culture.
        /// </summary>
        public override string GetString(string name)
        {
            return this.InternalGetString(name, null, false);
        }

        public override string GetString(string name, System.Globalization.CultureInfo culture)
        {
            return this.InternalGetString(name, culture, false);
        }
        /// <summary>
        /// Tries the per-culture manager first, then the captured default manager. It returns null
        /// when neither has the name or neither exists.
        /// </summary>
        public string InternalGetString(string name, System.Globalization.CultureInfo culture, bool passCulture)
        {
            string str = null;
            try
            {
                if (culture == null) { culture = Thread.CurrentThread.CurrentUICulture; }

                try
                {
                    ResourceManager rm = GetResourceManager(culture, true);
                    if (rm != null) str = (passCulture ? rm.GetString(name, culture) : rm.GetString(name));
                }
                catch { }

                if (str == null)
                {
                    if (this.defaultRes != null)
                    {
                        str = this.defaultRes.GetString(name);
                    }
                }
            }
            catch (Exception ex)
            {
                DevLog.WriteExceptionInfo(ex);
            }
            return str;
        }

        /// <summary>
        /// Can be called again: the manager swap happens once, and the culture is chosen again
        /// whenever the thread's UI culture has changed.
        /// </summary>
        public void Initialize()
        {
            try
            {
                if (!this.init)
                {
                    try
                    {
                        // Reading this property before overwriting its backing field is what
                        // captures the original manager. In the reverse order the property would
                        // return this instance, defaultRes would stay null and there would be no
                        // fallback.
                        PropertyInfo p = typeof(Properties.Resources).GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                        if (p != null)
                        {
                            ResourceManager resMan = p.GetValue(null, null) as ResourceManager;
                            // Keeps this instance from becoming its own fallback, which would make
                            // a missing string recurse through GetString without end.
                            if (resMan != this) this.defaultRes = resMan;
                        }
                    }
                    catch (Exception ex)
                    {
                        DevLog.WriteExceptionInfo(ex);
                    }

                    try
                    {
                        // Writing this instance into the generated class's static field makes that
                        // class's ResourceManager property, and so its string accessors, return
                        // text through this manager.
                        FieldInfo fieldInfo = typeof(Properties.Resources).GetField("resourceMan", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                        if (fieldInfo != null) fieldInfo.SetValue(null, this);
                    }
                    catch (Exception ex)
                    {
                        DevLog.WriteExceptionInfo(ex);
                    }
                }

                if (!init || !m_LastUICultureName.Equals(System.Threading.Thread.CurrentThread.CurrentUICulture.Name))
                {
                    // Defaults to en-US, and a registry value of 1 for Use English language under
                    // General keeps it. If the registry read fails, force_en stays 0 and the OS
                    // language decides.
                    string name = "en-US";
                    int force_en = 0;
                    try
                    {
                        TbReg reg = new TbReg("General");
                        reg.GetIntValue("Use English language", ref force_en);
                    }
                    catch (Exception ex)
                    {
                        DevLog.WriteExceptionInfo(ex);
                    }
                    if (force_en != 1)
                    {
                        // The choice follows CurrentCulture, not the UI culture, and then sets
                        // both. Example: an OS culture of de-AT gives deu, so the thread becomes
                        // de-DE and the label german. An unlisted language such as nld leaves
                        // en-US and keeps the label as it was.
                        switch (System.Globalization.CultureInfo.CurrentCulture.ThreeLetterISOLanguageName)
                        {
                            case "jpn":
                                name = "ja-JP";
                                m_CurSWLang = "japanese";
                                break;
                            case "fra":
                                name = "fr-FR";
                                m_CurSWLang = "french";
                                break;
                            case "pol":
                                name = "pl-PL";
                                m_CurSWLang = "polish";
                                break;
                            case "ces":
                                name = "cs-CZ";
                                m_CurSWLang = "czech";
                                break;
                            case "deu":
                                name = "de-DE";
                                m_CurSWLang = "german";
                                break;
                            case "spa":
                                name = "es-ES";
                                m_CurSWLang = "spanish";
                                break;
                            case "ita":
                                name = "it-IT";
                                m_CurSWLang = "italian";
                                break;
                            case "tur":
                                name = "tr-TR";
                                m_CurSWLang = "turkish";
                                break;
                            case "rus":
                                name = "ru-RU";
                                m_CurSWLang = "russian";
                                break;
                            case "zho":
                                // Chinese is split by the Windows language code: CHS gives zh-CN,
                                // CHT gives zh-TW, and any other Chinese variant keeps en-US.
                                switch (System.Globalization.CultureInfo.CurrentCulture.ThreeLetterWindowsLanguageName)
                                {
                                    case "CHS":
                                        name = "zh-CN";
                                        m_CurSWLang = "chinese-simplified";
                                        break;
                                    case "CHT":
                                        name = "zh-TW";
                                        m_CurSWLang = "chinese";
                                        break;
                                }
                                break;
                            case "kor":
                                name = "ko-KR";
                                m_CurSWLang = "korean";
                                break;
                            case "por":
                                name = "pt-BR";
                                m_CurSWLang = "portuguese-brazilian";
                                break;
                        }
                    }

                    if (!string.IsNullOrEmpty(name))
                    {
                        // Only the calling thread's cultures change. Its UI culture name now
                        // equals the stored name, so a repeat call on the same thread skips the
                        // selection.
                        m_LastUICultureName = name;
                        System.Globalization.CultureInfo newCulture = new System.Globalization.CultureInfo(name);
                        System.Threading.Thread.CurrentThread.CurrentCulture = newCulture;
                        System.Threading.Thread.CurrentThread.CurrentUICulture = newCulture;
                    }
                }
                // Set even when the reflection steps failed, so they are not retried.
                this.init = true;
            }
            catch (Exception ex)
            {
                DevLog.WriteExceptionInfo(ex);
            }
        }

        public static LangResourceManager Instance
        {
            get
            {
                // Created lazily on first read without locking. Reading it does not call
                // Initialize, and the setter can replace the shared instance.
                if (instance == null)
                {
                    instance = new LangResourceManager();
                }
                return instance;
            }
            set
            {
                instance = value;
            }
        }

        /// <summary>
        /// Returns msg when the current UI language is the default language, otherwise alt.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="alt"></param>
        public static string DefaultMessage(string msg, string alt)
        {
            // Example: under fr-FR the code fr differs from en, so alt is returned; en-GB and
            // en-US both give msg.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName != DefaultLang)
            {
                return alt;
            }

            return msg;
        }

        /// <summary>
        /// Gets an instance of the specified culture specific resource class
        /// </summary>
        /// <param name="culture"></param>
        /// <param name="tryParents"></param>
        /// <returns></returns>
        public static ResourceManager GetResourceManager(System.Globalization.CultureInfo culture, bool tryParents)
        {
            ResourceManager result = null;
            try
            {
                System.Globalization.CultureInfo c = culture;
                if (c == null) c = System.Threading.Thread.CurrentThread.CurrentUICulture;

                // Example: fr-CA tries zenteVia.Lang.fr_CA.Resources, then
                // zenteVia.Lang.fr.Resources. It stops at the invariant culture (empty name).
                while (true)
                {
                    string className = CultureNameToClassName(c.Name);
                    // With the culture that Initialize sets for German, this builds
                    // zenteVia.Lang.de_DE.Resources.
                    string fullName = typeof(LangResourceManager).Namespace + "." + className + ".Resources";
                    result = GetResourceManagerProperty(fullName);
                    // The walk ends when a class is found, when tryParents is false, or when the
                    // parent is the invariant culture or carries the same name. The result is null
                    // if nothing matched.
                    if (result == null && tryParents && c.Parent != null && c.Parent.Name.Length > 0 && c.Parent.Name != c.Name)
                        c = c.Parent;
                    else
                        break;
                }
            }
            catch (Exception ex)
            {
                // A thrown exception is logged and null is returned, which leaves
                // InternalGetString to use the default manager.
                DevLog.WriteExceptionInfo(ex);
            }
            return result;
        }

        public static ResourceManager GetResourceManagerProperty(string typeName)
        {
            ResourceManager result = null;
            try
            {
                // Without an assembly qualifier, Type.GetType searches only the calling assembly
                // and the core library, so the per-culture classes must be compiled into this
                // assembly.
                Type myType = Type.GetType(typeName);
                if (myType != null)
                {
                    PropertyInfo resourceManagerProperty = myType.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                    if (resourceManagerProperty != null)
                    {
                        // A property value that is not a ResourceManager throws in this cast. The
                        // catch logs it and null is returned, just as for a missing type or
                        // property.
                        result = (ResourceManager)resourceManagerProperty.GetValue(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                DevLog.WriteExceptionInfo(ex);
            }
            return result;
        }

        /// <summary>
        /// format a culture name for use in a namespace.
        /// e.g. en-US to en_US
        /// e.g. zh-CN to zh_CN
        /// </summary>
        /// <param name="cultureName"></param>
        /// <returns></returns>
        public static string CultureNameToClassName(string cultureName)
        {
            // Only hyphens change, so pt-BR becomes pt_BR and a script-tagged name such as zh-Hant
            // becomes zh_Hant.
            return cultureName.Replace('-', '_');
        }

        public static string getSWLang()
        {
            // Returns the label from the latest Initialize that matched a language, or english
            // before any match.
            return m_CurSWLang;
        }
    }
}
