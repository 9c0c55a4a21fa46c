// Plain stand-in for the game's loading of a mod folder at start, written from the mod's calls; not the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
	public static class LoadedModManager
	{
		public static List<Def> defs = new List<Def>();
		private static List<Assembly> modAssemblies = new List<Assembly>();
		private static string texturesFolder;

		/// <summary>
		/// Loads the folder's assemblies, defs, English keyed text and textures, then fills the [DefOf]
		/// classes and runs the [StaticConstructorOnStartup] classes' static constructors.
		/// </summary>
		public static void LoadMod(string folder)
		{
			modAssemblies = Files(folder, "Assemblies", "*.dll").Select(file =>
			{
				string name = AssemblyName.GetAssemblyName(file).Name;
				return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.LoadFrom(file);
			}).ToList();

			defs = Files(folder, "Defs", "*.xml").SelectMany(file => XDocument.Load(file).Root.Elements())
				.Select(element => (Def)Make(FindType(element.Name.LocalName), element)).ToList();

			Translator.keyed = Files(folder, Path.Combine("Languages", "English", "Keyed"), "*.xml")
				.SelectMany(file => XDocument.Load(file).Root.Elements())
				.ToDictionary(element => element.Name.LocalName, element => element.Value);

			texturesFolder = Path.Combine(folder, "Textures");

			List<Type> modTypes = modAssemblies.SelectMany(a => a.GetTypes()).ToList();
			foreach (Type type in modTypes.Where(t => t.IsDefined(typeof(DefOfAttribute), false)))
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
				{
					Def def = defs.FirstOrDefault(d => d.defName == field.Name && field.FieldType.IsInstanceOfType(d));
					if (def == null)
					{
						Log.Error("No def named " + field.Name + " for " + type.Name);
					}
					field.SetValue(null, def);
				}
			}
			foreach (Type type in modTypes.Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute), false)))
			{
				RuntimeHelpers.RunClassConstructor(type.TypeHandle);
			}
		}

		public static string TexturePath(string itemPath) => Path.Combine(texturesFolder, itemPath + ".png");

		private static IEnumerable<string> Files(string folder, string sub, string pattern)
		{
			string path = Path.Combine(folder, sub);
			return Directory.Exists(path) ? Directory.GetFiles(path, pattern, SearchOption.AllDirectories).OrderBy(f => f) : Enumerable.Empty<string>();
		}

		/// <summary>A class of this stand-in or of a loaded mod, by full or short name.</summary>
		private static Type FindType(string name)
		{
			return typeof(Def).Assembly.GetTypes().Concat(modAssemblies.SelectMany(a => a.GetTypes()))
				.FirstOrDefault(t => t.FullName == name || t.Name == name)
				?? throw new InvalidDataException("No class named " + name);
		}

		/// <summary>An instance of type whose fields are set from the element's children; children with no field are passed over.</summary>
		private static object Make(Type type, XElement element)
		{
			object made = Activator.CreateInstance(type);
			foreach (XElement child in element.Elements())
			{
				FieldInfo field = type.GetField(child.Name.LocalName);
				if (field != null)
				{
					field.SetValue(made, Value(field.FieldType, child));
				}
			}
			return made;
		}

		private static object Value(Type type, XElement element)
		{
			string className = (string)element.Attribute("Class");
			if (className != null)
			{
				type = FindType(className);
			}
			if (type == typeof(string))
			{
				return element.Value;
			}
			if (type == typeof(Type))
			{
				return FindType(element.Value.Trim());
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, element.Value.Trim());
			}
			if (type.IsPrimitive)
			{
				return Convert.ChangeType(element.Value.Trim(), type, CultureInfo.InvariantCulture);
			}
			if (typeof(IDictionary).IsAssignableFrom(type))
			{
				IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
				foreach (XElement child in element.Elements())
				{
					dictionary[child.Name.LocalName] = Value(type.GetGenericArguments()[1], child);
				}
				return dictionary;
			}
			if (typeof(IList).IsAssignableFrom(type))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (XElement child in element.Elements("li"))
				{
					list.Add(Value(type.GetGenericArguments()[0], child));
				}
				return list;
			}
			return Make(type, element);
		}
	}

	public static class Translator
	{
		public static Dictionary<string, string> keyed = new Dictionary<string, string>();

		/// <summary>The loaded keyed text; a missing key logs an error and answers the key.</summary>
		public static string Translate(this string key)
		{
			if (keyed.TryGetValue(key, out string text))
			{
				return text;
			}
			Log.Error("Missing keyed translation: " + key);
			return key;
		}
	}

	public static class ContentFinder<T> where T : class
	{
		/// <summary>The texture at Textures/itemPath.png of the loaded mod; null when there is none.</summary>
		public static T Get(string itemPath, bool reportFailure = true)
		{
			if (File.Exists(LoadedModManager.TexturePath(itemPath)))
			{
				return new Texture2D { name = itemPath } as T;
			}
			if (reportFailure)
			{
				Log.Error("Could not load " + typeof(T).Name + " at " + itemPath);
			}
			return null;
		}
	}
}
