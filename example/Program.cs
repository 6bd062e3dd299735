using System;
using System.Resources;
using System.Windows.Forms;
using AppsResources;
using AxTPDFilterLib;

namespace Example
{
	/// <summary>
	/// A caller of the libraries: "Example APPLICATION" lists the languages of an application,
	/// "Example RAWFILE FORMAT" reads a raw pen file through the TPDFilter control.
	/// </summary>
	class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			if (args.Length == 1)
			{
				return ListLanguages(args[0]);
			}
			if (args.Length == 2)
			{
				return ReadRawFile(args[0], int.Parse(args[1]));
			}
			Console.Error.WriteLine("usage: Example APPLICATION | Example RAWFILE FORMAT");
			return 2;
		}

		static int ListLanguages(string application)
		{
			string english = null;
			foreach (LangType lang in new CFormDisply().getLanguagesArray(application))
			{
				Console.WriteLine("{0}\t{1}\t{2}", lang.LanguageName, lang.ResourceBaseName, lang.RightToLeft ? "right-to-left" : "left-to-right");
				if (lang.LanguageName == "English")
				{
					english = lang.ResourceBaseName;
				}
			}
			if (english == null)
			{
				Console.WriteLine("no English table for {0}", application);
				return 1;
			}
			try
			{
				Console.WriteLine("AppName: {0}", new ResourceManager(english, typeof(CFormDisply).Assembly).GetString("AppName"));
				return 0;
			}
			catch (MissingManifestResourceException ex)
			{
				Console.WriteLine(ex.Message);
				return 1;
			}
		}

		static int ReadRawFile(string fileName, int format)
		{
			using (Form form = new Form())
			{
				AxTPDFilter filter = new AxTPDFilter();
				filter.TPDPoint += delegate(object sender, _DTPDFilterEvents_TPDPointEvent e)
				{
					Console.WriteLine("x={0} y={1} z={2} type={3} pressure={4} extended={5} resolution={6}", e.lngX, e.lngY, e.lngZ, e.lngType, e.lngPressure, e.lngExtended, e.lngResolution);
				};
				try
				{
					form.Controls.Add(filter);
					form.CreateControl();
					Console.WriteLine("ReadRawFile returned {0}", filter.ReadRawFile(ref fileName, format));
					return 0;
				}
				catch (Exception ex)
				{
					Console.WriteLine("{0}: {1}", ex.GetType().Name, ex.Message);
					return 1;
				}
			}
		}
	}
}
