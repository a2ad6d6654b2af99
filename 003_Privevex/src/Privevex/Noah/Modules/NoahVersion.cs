using System;

namespace Privevex.Noah.Modules
{
   public partial class NoahProperties
   {
      /// <summary>
      /// Versión de Noah
      /// </summary>
      public class NoahVersion
      {
         /// <summary>
         /// These values are immutable from outside the assembly. The setters are private and the
         /// constructor is internal, so only this library can create a version.
         /// </summary>
         private int _fileMajorPart;
         private int _fileMinorPart;
         private int _fileBuildPart;
         private int _filePrivatePart;
         private string _patchVersion;

         /// <summary>
         /// The parts are stored exactly as given, with no range or sign checks, so zero or
         /// negative values pass through unchanged.
         /// </summary>
         internal NoahVersion(int fileMajorPart,
                              int fileMinorPart,
                              int fileBuildPart,
                              int filePrivatePart,
                              string patchVersion)
         {
            this.FileMajorPart = fileMajorPart;
            this.FileMinorPart = fileMinorPart;
            this.FileBuildPart = fileBuildPart;
            this.FilePrivatePart = filePrivatePart;
            this.PatchVersion = patchVersion;
         }
         /// <summary>
         /// Version mayor del programa Noah.
         /// </summary>
         public int FileMajorPart
         {
            get { return _fileMajorPart; }
            private set { _fileMajorPart = value; }
         }
         /// <summary>
         /// Version menor del programa Noah.
         /// </summary>
         public int FileMinorPart
         {
            get { return _fileMinorPart; }
            private set { _fileMinorPart = value; }
         }
         /// <summary>
         /// Versión de la compilación del programa Noah.
         /// </summary>
         public int FileBuildPart
         {
            get { return _fileBuildPart; }
            private set { _fileBuildPart = value; }
         }
         /// <summary>
         /// Versión privada del programa Noah.
         /// </summary>
         public int FilePrivatePart
         {
            get { return _filePrivatePart; }
            private set { _filePrivatePart = value; }
         }
         /// <summary>
         /// Versión del patch del programa Noah.
         /// </summary>
         public string PatchVersion
         {
            // A free-form string kept as received. It may be null or empty, and it is not part of
            // any numeric comparison here.
            get { return _patchVersion; }
            private set { _patchVersion = value; }
         }
      }
   }
}
