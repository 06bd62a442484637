// Stand-in for the maker's CommonLang library (served nowhere): only the ReflectionUtil members Pomelo calls.
using System;
using System.IO;
using System.Reflection;

namespace CommonLang.Property
{
    public static class ReflectionUtil
    {
        /// <summary>
        /// Loads every *.dll in dir; one that fails to load is reported and skipped.
        /// </summary>
        public static void LoadDlls(DirectoryInfo dir)
        {
            foreach (FileInfo file in dir.GetFiles("*.dll"))
            {
                try
                {
                    Assembly.LoadFrom(file.FullName);
                }
                catch (Exception err)
                {
                    Console.WriteLine("LoadDlls skip " + file.Name + ": " + err.Message);
                }
            }
        }

        /// <summary>
        /// Finds a type by full name in every assembly loaded in the AppDomain; null when none has it.
        /// </summary>
        public static Type GetType(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
            {
                return null;
            }
            Type type = Type.GetType(fullName, false);
            if (type != null)
            {
                return type;
            }
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = asm.GetType(fullName, false);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        public static object CreateInstance(Type t)
        {
            return Activator.CreateInstance(t);
        }

        // Creates the class named fullName and returns it as T.
        public static T CreateInterface<T>(string fullName)
        {
            Type type = GetType(fullName);
            if (type == null)
            {
                throw new TypeLoadException("ReflectionUtil: class not found: " + fullName);
            }
            object obj = CreateInstance(type);
            if (!(obj is T))
            {
                throw new InvalidCastException("ReflectionUtil: class " + fullName + " is not a " + typeof(T).FullName);
            }
            return (T)obj;
        }
    }
}
