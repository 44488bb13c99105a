using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;
using System.Linq;

namespace Zennelia.Common
{
   /// <summary>
   /// Represents any FSO-program
   /// </summary>
   public abstract class BaseProgram : IDisposable
   {
      /// <summary>
      /// Gets the icon matching the specified image list size
      /// </summary>
      /// <param name="imageListImageSize">The image list image size.</param>
      /// <returns>The matching icon</returns>
      public abstract Image GetIcon(Size imageListImageSize);

      /// <summary>
      /// Returns the version with patch or if not applicable the same as in <see cref="Version"/>
      /// </summary>
      public abstract string GetVersionWithPatch();

      /// <summary>
      /// Returns <c>True</c> if a new position can be created with this program.
      /// </summary>
      public abstract bool CanCreatePositions { get; }

      /// <summary>
      /// Gets the base name of the program.
      /// </summary>
      public abstract string BaseName { get; }

      /// <summary>
      /// Gets the name of the file (the last part of the path).
      /// </summary>
      internal abstract string FileName { get; }

      /// <summary>
      /// Gets the value determines whether the information of the program is shown in the FSO4 Control-Panel (FSO4 Lizenz uebersicht).
      /// </summary>
      /// <value><c>true</c> if show in the FSO4 information; otherwise, <c>false</c>.</value>
      public abstract bool ShowInFSOLicenseOverview { get; }

      /// <summary>
      /// Gets/Sets Demo is enabled
      /// </summary>
      public bool IsDemoEnabled { get; internal set; }

      /// <summary>
      /// Gets/Sets Has output of any kind
      /// </summary>
      public bool HasOutput { get; set; }

      /// <summary>
      /// Gets/Sets is Silent enabled
      /// </summary>
      public bool CanSilent { get; internal set; }

      /// <summary>
      /// Returns a <see cref="ProcessStartInfo"/> that is created from <see cref="StartArguments"/> and the given <paramref name="additionalParameters"/> In case both are set
      /// <paramref name="additionalParameters"/> are concatenated to <see cref="StartArguments"/> in the form of [StartArguments] [additionalParameters].
      /// <param name="additionalParameters">Additional parameters, appended after the <see cref="StartArguments"/>.</param>
      /// </summary>
      public virtual ProcessStartInfo CreateStartInfo(string additionalParameters = null)
      {
         string predefined = StartArguments ?? "";
         string additional = additionalParameters ?? "";
         // Trim removes the joining space when either part is empty, so null plus null gives an
         // empty string rather than a lone space.
         string args = (predefined + " " + additional).Trim();

         return new ProcessStartInfo(FilePath, args);
      }

      public virtual bool CanStart
      {
         get
         {
            return !IsRemoved && !string.IsNullOrEmpty(Directory) && !string.IsNullOrEmpty(FileName) && File.Exists(FilePath);
         }
      }

      public bool HasPredecessor { get { return PredecessorKey > 0; } }

      public bool IsFavorite { get; set; }

      public bool IsVisible { get; internal set; }

      public bool IsUniqueInProject { get; internal set; }

      public bool IsObsolete { get; internal set; }

      public virtual bool IsRemoved { get; internal set; }

      public bool IsLicensed { get; internal set; }

      /// <summary>
      /// Gets if the program is a DCProgram.
      /// </summary>
      public virtual bool IsDc
      {
         get { return false; }
      }

      public string StartArguments { get; internal set; }

      public DateTime CreationTime
      {
         get
         {
            string prgPath = FilePath;
            // A missing file reports the current time, so the value changes on every read until
            // the file exists.
            return !File.Exists(prgPath) ? DateTime.Now : File.GetLastWriteTime(prgPath);
         }
      }

      /// <summary>
      /// Gets the description.
      /// </summary>
      public string Description { get; internal set; }

      public string OutDescription { get; internal set; }

      public virtual string FilePath { get { return Path.Combine(Directory, FileName); } }

      public string Directory { get; internal set; }

      public string HelpFileName { get; internal set; }

      internal int GroupId { get; set; }

      public string IconFile { get; internal set; }

      /// <summary>
      /// Gets the key.
      /// </summary>
      public virtual int Key { get; internal set; }

      /// <summary>
      /// Gets the default key.
      /// </summary>
      /// <value>The default key.</value>
      public int DefaultKey { get; internal set; }

      /// <summary>
      /// Gets the key to the predecessor
      /// </summary>
      public int PredecessorKey { get; internal set; }

      /// <summary>
      /// Gets the name.
      /// </summary>
      public string Name { get; internal set; }

      /// <summary>
      /// Gets/Sets the Ui culture id
      /// </summary>
      public int UiCultureId { get; internal set; }

      /// <summary>
      /// Gets/Sets the Out culture id
      /// </summary>
      public int OutCultureId { get; internal set; }

      /// <summary>
      /// Gets the version.
      /// </summary>
      public string Version { get; internal set; }

      /// <summary>
      /// Example: Revision 1 and Year 2023 give "01/2023".
      /// </summary>
      public string LongVersion { get { return Revision.ToString("D2") + "/" + Year.ToString("D4"); } }

      /// <summary>
      /// Gets the version year.
      /// </summary>
      public virtual int Year { get { return ProgramVersionParser.ParseYear(Version); } }

      /// <summary>
      /// Gets the version revision.
      /// </summary>
      public virtual int Revision { get { return ProgramVersionParser.ParseRevision(Version); } }

      internal Dictionary<int, string> LanguageNames { get; set; } = new Dictionary<int, string>();

      internal int[] OutCultureIds { get; set; } = Array.Empty<int>();

      public int[] CompatibleProgs { get; internal set; } = Array.Empty<int>();

      public int[] AlternativeProgs { get; internal set; } = Array.Empty<int>();

      public virtual string WorkingDirectory { get; } = string.Empty;
      private Image _iconSmall;
      private Image _iconLarge;
      private Image _iconScaledSmall;
      private Image _iconScaledLarge;

      private bool _iconsLoaded;

      /// <inheritdoc cref="IDisposable.Dispose" />
      public void Dispose()
      {
         // Only images loaded by this program are disposed. The shared fallback images from
         // ProgramIconManager are never stored in these fields.
         _iconSmall?.Dispose();
         _iconLarge?.Dispose();
         _iconScaledSmall?.Dispose();
         _iconScaledLarge?.Dispose();
      }

      /// <summary>
      /// Started the executable
      /// </summary>
      /// <exception cref="Zennelia.OperationFailedException">Execution failed</exception>
      public virtual int Execute(bool waitForExit)
      {
         return Execute(string.Empty, waitForExit);
      }

      /// <summary>
      /// Started the executable with the specified configuration
      /// </summary>
      /// <exception cref="Zennelia.OperationFailedException">Execution failed</exception>
      public virtual int Execute(ProgramStartConfig startConfig, bool waitForExit)
      {
         string args = startConfig != null ? startConfig.CreateCommandline() : "";
         return Execute(args, waitForExit);
      }

      /// <summary>
      /// Started the executable with the specified arguments. These are appended to the default <see cref="StartArguments">StartArguments</see>
      /// </summary>
      /// <exception cref="Zennelia.OperationFailedException">Execution failed</exception>
      [EnvironmentPermission(SecurityAction.Demand, Unrestricted = true)]
      public virtual int Execute(string arguments, bool waitForExit)
      {
         string errorMsg;

         if (IsRemoved)
         {
            errorMsg = string.Format(Properties.Resources.MSG_ProgramRemovedError, Name);
            throw new OperationFailedException(errorMsg);
         }

         if (!CanStart)
         {
            errorMsg = string.Format(Properties.Resources.MSG_ProgramConfigurationError, Name);
            throw new OperationFailedException(errorMsg);
         }

         var prg = new Process { StartInfo = { FileName = FilePath } };

         if (WorkingDirectory != string.Empty)
         {
            prg.StartInfo.WorkingDirectory = WorkingDirectory;
         }

         // Unlike CreateStartInfo, nothing is trimmed here. A null StartArguments with arguments
         // set produces a leading space.
         string prgArguments = string.IsNullOrEmpty(arguments) ? StartArguments : StartArguments + " " + arguments;
         prg.StartInfo.Arguments = prgArguments;

         int id = 0;

         try
         {
            prg.Start();
            if (waitForExit)
            {
               prg.WaitForExit();
            }
            else
            {
               // The Id is read before Dispose, because it cannot be read once the process object
               // is disposed. When waiting for exit, 0 is returned instead.
               id = prg.Id;
            }
         }
         catch (Exception ex) when (ex is Win32Exception || ex is InvalidOperationException)
         {
            string errorMessage = string.Format(Properties.Resources.MSG_ProgramExecuteFaild, this.Name);
            throw new OperationFailedException(errorMessage, ex);
         }
         finally
         {
            prg.Dispose();
         }

         return id;
      }

      /// <summary>
      /// Returns <c>True</c> if the program file exists.
      /// </summary>
      public bool IsInstalled()
      {
         return File.Exists(FilePath);
      }

      /// <summary>
      /// Gets the outculture id closest to the preferred culture id. As there are countries that have no program output versions themselves,
      /// get the program out version the preferred languages is closest to.
      /// </summary>
      /// <param name="preferredCultureId">The culture ID to search.</param>
      /// <returns>The culture ID.</returns>
      public int GetOutCultureId(int preferredCultureId)
      {
         bool supported = OutCultureIds.Any(x => x == preferredCultureId);
         if (!supported)
         {
            // An unsupported culture is mapped to a default language. The mapped value is returned
            // without checking that it is in OutCultureIds.
            return Environment.GetDefaultLanguage(preferredCultureId);
         }

         return preferredCultureId;
      }

      /// <summary>
      /// Gets a description if a program out is defined. If no program out is defined for this language, return the description for 
      /// default language.
      /// </summary>
      public string GetOutDescription(int cultureId)
      {
         bool found = LanguageNames.TryGetValue(GetOutCultureId(cultureId), out var result);
         // The lookup uses the mapped culture, so a language with no entry of its own can still
         // get the name of its closest supported output.
         return  !found ? Description : result;
      }

      /// <summary>
      /// Gets an image Icon save
      /// </summary>
      public Image IconSmall
      {
         get
         {
            LoadIconsIfNecessary();
            return _iconSmall ?? ProgramIconManager.Instance.IconFlNewSmall;
         }
      }

      /// <summary>
      /// Gets an image Icon save
      /// </summary>
      public Image IconLarge
      {
         get
         {
            LoadIconsIfNecessary();
            return _iconLarge ?? ProgramIconManager.Instance.IconFlNewLarge;
         }
      }

      /// <summary>
      /// Gets an image Icon save
      /// </summary>
      public Image IconScaledSmall
      {
         get
         {
            LoadIconsIfNecessary();
            return _iconScaledSmall ?? ProgramIconManager.Instance.IconFlNewScaledSmall;
         }
      }

      /// <summary>
      /// Gets an image Icon save
      /// </summary>
      public Image IconScaledLarge
      {
         get
         {
            LoadIconsIfNecessary();
            return _iconScaledLarge ?? ProgramIconManager.Instance.IconFlNewScaledLarge;
         }
      }

      private void LoadIconsIfNecessary()
      {
         if (_iconsLoaded)
         {
            return;
         }

         // The flag is set before loading, so a failed or missing icon is never retried. The
         // getters then return the shared fallback images for the lifetime of this object.
         _iconsLoaded = true;

         var iconmgr = ProgramIconManager.Instance;
         // This is notified before GetIcon runs, including when the file turns out to be missing.
         iconmgr.SomeProgramIconWasLoaded();

         _iconSmall = GetIcon(new Size(ProgramIconManager.IconSizeSmall, ProgramIconManager.IconSizeSmall));
         if (_iconSmall == null)
         {
            // file is missing
            return;
         }

         _iconLarge = GetIcon(new Size(ProgramIconManager.IconSizeLarge, ProgramIconManager.IconSizeLarge));

         _iconScaledSmall = iconmgr.AutoScaleImage(_iconSmall);
         _iconScaledLarge = iconmgr.AutoScaleImage(_iconLarge);
      }

      /// <summary>Creates a program object instance from a program key.</summary>
      public static BaseProgram FromKey(int prgKey)
      {
         // This relies on the indexer returning null for an unknown key, which is turned into
         // KeyNotFoundException here.
         var prg = ProgramList.Instance[prgKey];
         if (prg == null)
         {
            throw new KeyNotFoundException($"Program Key={prgKey} not found.");
         }

         return prg;
      }
   }

   public class DCProgram : BaseProgram
   {
      private readonly string _filePath;
      internal string RegistryName { get; }

      /// <summary>
      /// These are used only when the file is missing or has no path. Otherwise SetVersion
      /// overwrites them, and Version stays null.
      /// </summary>
      private int _year = 2023;
      private int _revision = 1;

      /// <summary>
      /// Creates a DC-Program via the keys specified
      /// </summary>
      /// <param name="prgKey">The prg key.</param>
      /// <param name="shortName">The short name.</param>
      public DCProgram(int prgKey, string shortName, string filePath, bool isDemoEnabled, bool isHidden, string registryName = "")
      {
         Key = DefaultKey = prgKey;
         Name = shortName;
         RegistryName = registryName;
         _filePath = filePath;
         IsVisible = !isHidden;
         IsDemoEnabled = isDemoEnabled;
         HasOutput = false;
         IsLicensed = false;

         SetDirectory();
         SetVersion();
      }

      private void SetVersion()
      {
         if (string.IsNullOrEmpty(_filePath) || !File.Exists(_filePath))
         {
            return;
         }

         FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(_filePath);

         // Major 23 and minor 1 give Version "01/23" and Year 2023. FileMajorPart is a two-digit
         // year offset from 2000.
         this.Version = $"{fileVersion.FileMinorPart:D2}/{fileVersion.FileMajorPart}";
         _year = fileVersion.FileMajorPart + 2000;
         _revision = fileVersion.FileMinorPart;
      }

      private void SetDirectory()
      {
         string prgPath = _filePath;
         if (!string.IsNullOrEmpty(prgPath))
         {
            // An empty path leaves Directory null, which makes CanStart false.
            Directory = Path.GetDirectoryName(prgPath);
         }
      }

      public override Image GetIcon(Size imageListImageSize)
      {
         Image icon = null;
         // Check if file exists and return icon
         if (File.Exists(this.FilePath))
         {
            try
            {
               using Icon ico = Icon.ExtractAssociatedIcon(FilePath);
               if (ico != null)
               {
                  // The extracted icon is drawn resized onto a new Bitmap.
                  using Bitmap bitmap = ico.ToBitmap();
                  icon = new Bitmap(bitmap, imageListImageSize);
               }
            }
            catch
            {
               // ignored:
            }
         }
         return icon;
      }

      public override string GetVersionWithPatch()
      {
         return this.Version;
      }

      /// <summary>
      /// Before 2024, only the program named exactly "DCSampleClient" may create positions.
      /// </summary>
      public override bool CanCreatePositions => CanStart && IsVisible && (Year >= 2024 || Name == "DCSampleClient");

      public override string BaseName => Name;

      public override int Year => _year;
      public override int Revision => _revision;

      internal override string FileName => Path.GetFileName(_filePath);

      public override bool ShowInFSOLicenseOverview => true;

      public override string FilePath => _filePath;

      public override bool IsDc => true;

      /// <summary>
      /// Position import starts at revision 2 of 2024.
      /// </summary>
      public bool SupportsPositionImport => (Year == 2024 && Revision >= 2) || Year > 2024;

      /// <summary>
      /// Returns the file path for the given program name.
      /// </summary>
      public static string GetFilePath(string prgName)
      {
         // Indem der Key \server abgefragt wird, wird auch implizit geprüft, ob das Programm
         // mit Stammdatenbanken umgehen kann.
         using var serverKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(prgName + ".Dokument\\protocol\\StdFileEditing\\server");

         // This returns the first non-null value under the key, in GetValueNames order. A missing
         // key gives an empty string, never null.
         return serverKey
            ?.GetValueNames()
            .Select(c => serverKey.GetValue(c))
            .FirstOrDefault(v => v != null)?.ToString() ?? string.Empty;
      }

      public override string ToString()
      {
         return $"DCProgram '{Name}'";
      }
   }
}
