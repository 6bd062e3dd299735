/*
 * Checks CFormDisply in two ways. The first test expects getLanguagesArray to give nine entries
 * for each of four application names, whatever their case, and nothing for other names or null.
 * The second expects the English string tables to have every key filled in.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Resources;
using AppsResources;
using Xunit;

namespace Tests
{
	public class AppsResourcesTests
	{
		[Fact]
		public void EachCallListsJustThatApplicationsLanguagesOnce()
		{
			CFormDisply display = new CFormDisply();
			foreach (string application in new[] { "penink", "snapshot", "propertiesP1", "propertiesP2" })
			{
				// The upper-cased name must give the same base names, in the same order, as the
				// name as given.
				ArrayList first = display.getLanguagesArray(application.ToUpper());
				LangType[] second = display.getLanguagesArray(application).Cast<LangType>().ToArray();
				Assert.Equal(9, second.Length);
				Assert.Equal(first.Cast<LangType>().Select(l => l.ResourceBaseName), second.Select(l => l.ResourceBaseName));
				Assert.All(second, l => Assert.StartsWith("AppsResources.Strings-" + application + "-", l.ResourceBaseName));
				Assert.Equal(new[] { "Arabic" }, second.Where(l => l.RightToLeft).Select(l => l.LanguageName));
			}
			foreach (string application in new[] { "service", "spacecrushers", "unknown", null })
			{
				Assert.Empty(display.getLanguagesArray(application));
			}
		}

		[Fact]
		public void EnglishTablesHoldEveryKeyOfTheirClass()
		{
			LangType english = new CFormDisply().getLanguagesArray("penink").Cast<LangType>().Single(l => l.LanguageName == "English");
			ResourceManager penink = new ResourceManager(english.ResourceBaseName, typeof(CFormDisply).Assembly);
			foreach (string table in new[] { "Strings_penink_en", "Strings_spacecrushers_en" })
			{
				// The keys are the static non-public string properties of the generated table
				// class; passing true makes GetType throw if that class is missing.
				PropertyInfo[] keys = typeof(CFormDisply).Assembly.GetType("AppsResources." + table, true)
					.GetProperties(BindingFlags.Static | BindingFlags.NonPublic).Where(p => p.PropertyType == typeof(string)).ToArray();
				Assert.Equal(table == "Strings_penink_en" ? 178 : 13, keys.Length);
				foreach (PropertyInfo key in keys)
				{
					string value = (string)key.GetValue(null);
					Assert.False(string.IsNullOrEmpty(value), table + "." + key.Name);
					if (table == "Strings_penink_en")
					{
						// Only the penink table is compared against the ResourceManager built from
						// the English base name.
						Assert.Equal(value, penink.GetString(key.Name));
					}
				}
			}
		}
	}
}
