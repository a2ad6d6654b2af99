using System.Reflection;
using Privevex.Noah.ClientIF;
using log4net;

namespace Privevex.Noah.Modules
{
   /// <summary>
   /// Información sobre propiedades del protocolo Noah.
   /// </summary>
   public partial class NoahProperties
   {
      /// <summary>
      /// The protocol-level properties object this wrapper reads from. It is shared, not copied.
      /// </summary>
      private readonly Privevex.Noah.ClientIF.NoahProperties proto;
      private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      /// <summary>
      /// Mayor de los tamaños máximos definidos para la comunicación de todos los manufacturers Nodbios conectados.
      /// </summary>
      private int? _maxBigBlobSize;
      /// <summary>
      /// Menor de los tamaños máximos definidos para la comunicación de todos los manufacturers Nodbios conectados.
      /// </summary>
      private int? _maxSmallBlobSize;
      /// <summary>
      /// Mayor de los tamaños máximos definidos para el almacenamiento de información de setup en bbdd.
      /// </summary>
      private int? _maxSetupBlobSize;
      /// <summary>
      /// Versión del servidor Noah a la que se ha conectado el ModuleIF.
      /// <para/>
      /// Asignado en el constructor.
      /// </summary>
      private NoahVersion _serverVersion;
      /// <summary>
      /// Versión del protocolo Noah a la que dice suscribirse el ModuleIF.
      /// <para/>
      /// Asignado en el constructor.
      /// </summary>
      private NoahVersion _clientVersion;
      /// <summary>
      /// True si los módulos terceros pueden seleccionar otro paciente distinto al actual que simultáneamente se navega en Noah.
      /// <para/>
      /// Asignado en el constructor.
      /// </summary>
      private bool? _modulesCanSetPatient;

      /// <summary>
      /// Constructor de la información.
      /// </summary>
      internal NoahProperties()
      {

      }

      /// <summary>
      /// Constructor de la información utilizada por el IF.
      /// </summary>
      internal NoahProperties(Privevex.Noah.ClientIF.NoahProperties np)
      {
         // The reference is kept because the blob size getters and MaxManufacturerBlobSize read
         // from it after construction. It is only assigned here, so with the parameterless
         // constructor it stays null.
         this.proto = np;
         // A missing server version is allowed and leaves ServerVersion null, which callers must
         // handle. The client version below is read without this check.
         if (np.ServerVersion != null)
         {
            this.ServerVersion = new NoahVersion(np.ServerVersion.FileMajorPart,
                                                 np.ServerVersion.FileMinorPart,
                                                 np.ServerVersion.FileBuildPart,
                                                 np.ServerVersion.FilePrivatePart,
                                                 np.ServerVersion.PatchVersion);
         }
         // Each part is copied into a local NoahVersion, so callers see a snapshot that does not
         // depend on the protocol type.
         this.ClientVersion = new NoahVersion(np.ClientVersion.FileMajorPart,
                                              np.ClientVersion.FileMinorPart,
                                              np.ClientVersion.FileBuildPart,
                                              np.ClientVersion.FilePrivatePart,
                                              np.ClientVersion.PatchVersion);
         // Without blob data the three sizes stay null here. Their getters try the protocol object
         // again when they are read.
         if (np.DatabaseBlobs != null)
         {
            this.MaxBigBlobSize = np.DatabaseBlobs.PublicDataSize;
            this.MaxSmallBlobSize = np.DatabaseBlobs.PrivateDataSize;
            this.MaxSetupBlobSize = np.DatabaseBlobs.UserSetupSize;
         }
         // The nullable type is kept so that an undetermined value stays separate from false.
         this.ModulesCanSetPatient = np.ModulesCanSetPatient;
      }

      #region Server

      /// <summary>
      /// Versión del servidor Noah a la que se ha conectado el ModuleIF.
      /// null si el sistema no lo determina.
      /// </summary>
      public NoahVersion ServerVersion
      {
         get { return _serverVersion; }
         private set { _serverVersion = value; }
      }

      /// <summary>
      /// Versión del protocolo Noah a la que dice suscribirse el ModuleIF.
      /// </summary>
      public NoahVersion ClientVersion
      {
         get { return _clientVersion; }
         private set { _clientVersion = value; }
      }

      #endregion
      #region DatabaseBlobs

      /// <summary>
      /// Mayor de los tamaños máximos definidos para la comunicación de todos los manufacturers Nodbios conectados.
      /// </summary>
      public int? MaxBigBlobSize
      {
         get
         {
            // A null cache means the value was not captured when the object was built, so it is
            // read from the protocol object on first access and kept. Once a value is cached,
            // later changes to the protocol object are not seen.
            if (!_maxBigBlobSize.HasValue
                && this.proto.DatabaseBlobs != null)
            {
               _maxBigBlobSize = this.proto.DatabaseBlobs.PublicDataSize;
            }
            return _maxBigBlobSize;
         }
         private set { this._maxBigBlobSize = value; }
      }

      /// <summary>
      /// Menor de los tamaños máximos definidos para la comunicación de todos los manufacturers Nodbios conectados.
      /// </summary>
      public int? MaxSmallBlobSize
      {
         get
         {
            // This follows the same rule as MaxBigBlobSize: the value is filled once, and only
            // while the cache is empty and blob data exists.
            if (!_maxSmallBlobSize.HasValue
                && this.proto.DatabaseBlobs != null)
            {
               _maxSmallBlobSize = this.proto.DatabaseBlobs.PrivateDataSize;
            }
            return _maxSmallBlobSize;
         }
         private set { this._maxSmallBlobSize = value; }
      }

      /// <summary>
      /// Mayor de los tamaños máximos definidos para el almacenamiento de información de setup en bbdd.
      /// </summary>
      public int? MaxSetupBlobSize
      {
         get
         {
            // The lazy fill reads UserSetupSize, as the constructor does.
            if (!_maxSetupBlobSize.HasValue
                && this.proto.DatabaseBlobs != null)
            {
               _maxSetupBlobSize = this.proto.DatabaseBlobs.UserSetupSize;
            }
            return _maxSetupBlobSize;
         }
         private set { this._maxSetupBlobSize = value; }
      }

      /// <summary>
      ///  Tamaño máximo de información de setup definido por un manufacturer.
      /// </summary>
      public int? MaxManufacturerBlobSize
      {
         get
         {
            // This value is never cached. Every read goes to the protocol object, so it returns
            // null whenever blob data is missing at that moment.
            if (this.proto.DatabaseBlobs == null)
               return null;
            else
               return this.proto.DatabaseBlobs.ManufacturerSetupSize;
         }
      }
      #endregion
      #region ModulesCanSetPatient

      /// <summary>
      /// True si los módulos terceros pueden seleccionar otro paciente distinto al actual que simultáneamente se navega en Noah.
      /// </summary>
      public bool? ModulesCanSetPatient
      {
         // Set once in the constructor and read-only afterwards.
         get { return _modulesCanSetPatient; }
         private set { _modulesCanSetPatient = value; }
      }
      #endregion
   }
}
