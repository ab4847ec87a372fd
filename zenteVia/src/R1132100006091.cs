/*
 * Maps one JSON object, whose keys name entries, onto typed properties; each entry type shown
 * holds a single url string. The Newtonsoft.Json import supplies JsonProperty, which binds keys
 * that cannot be C# names, or whose names are taken, to underscore-prefixed properties. Properties
 * without the attribute bind by their own name. A key absent from the JSON leaves its property
 * null, so callers must check before reading url. R1132100006091_Root wraps this class for JSON
 * that places the object under a key of the same name.
 */
using Newtonsoft.Json;

namespace zenteVia
{
    /// <summary>
    /// Deserialization target. Under the default Newtonsoft settings, a JSON key with no matching
    /// property is ignored, and the order of the properties here does not affect binding.
    /// </summary>
    public class R1132100006091
    {
        /// <summary>
        /// The property's name matches its type's name, so the JSON key OfficeDocConversion binds
        /// to it directly with no attribute.
        /// </summary>
        public OfficeDocConversion OfficeDocConversion { get; set; }
        public DFSObjectStorage DFSObjectStorage { get; set; }
        /// <summary>
        /// The type of the "SemanticGraphIndex" entry, which _SemanticGraphIndex receives.
        /// </summary>
        public class SemanticGraphIndex
        {
            public string url { get; set; }
        }
        /// <summary>
        /// The property carries an underscore because a member cannot share a name with the nested
        /// SemanticGraphIndex type. The attribute maps it back to the plain key.
        /// </summary>
        [JsonProperty("SemanticGraphIndex")]
        public SemanticGraphIndex _SemanticGraphIndex { get; set; }
        /// <summary>
        /// C# identifiers cannot begin with a digit. Keys such as 3DOfflineRendering,
        /// 2DVectorization and 6WTAG therefore bind through JsonProperty to properties with a
        /// leading underscore.
        /// </summary>
        [JsonProperty("3DOfflineRendering")]
        public _3DOfflineRendering _3DOfflineRendering { get; set; }
        public SCPresentation SCPresentation { get; set; }
        /// <summary>
        /// This key starts with a letter, but the property adds an underscore. Without the
        /// attribute, binding would look for a key spelled _MIREVIK and never find MIREVIK.
        /// </summary>
        [JsonProperty("MIREVIK")]
        public _MIREVIK _MIREVIK { get; set; }
        [JsonProperty("3DCOMPASS")]
        public _3DCOMPASS _3DCOMPASS { get; set; }
        public SPAContentOptimizer SPAContentOptimizer { get; set; }
        [JsonProperty("3DLifecycle")]
        public _3DLifecycle _3DLifecycle { get; set; }
        public OnePartWrapper OnePartWrapper { get; set; }
        [JsonProperty("3DVisuContentOptim")]
        public _3DVisuContentOptim _3DVisuContentOptim { get; set; }
        [JsonProperty("3DSPACE")]
        public _3DSPACE _3DSPACE { get; set; }
        public SaaSMessagingService SaaSMessagingService { get; set; }
        public X3DPhoto X3DPhoto { get; set; }
        [JsonProperty("3DAnalytics")]
        public _3DAnalytics _3DAnalytics { get; set; }
        public PartSupplyContent PartSupplyContent { get; set; }
        public SocialMedia SocialMedia { get; set; }
        public SMAExeCloudNDB SMAExeCloudNDB { get; set; }
        [JsonProperty("3DDASHBOARD")]
        public _3DDASHBOARD _3DDASHBOARD { get; set; }
        public MonitoringBroker MonitoringBroker { get; set; }
        [JsonProperty("3DLean")]
        public _3DLean _3DLean { get; set; }
        [JsonProperty("3DPlanetData")]
        public _3DPlanetData _3DPlanetData { get; set; }
        public PartSupply PartSupply { get; set; }
        public MePreferences MePreferences { get; set; }
        public X3DCreatorHome X3DCreatorHome { get; set; }
        public XCADDataProcessor XCADDataProcessor { get; set; }
        public UsersGroup UsersGroup { get; set; }
        public Exchange Exchange { get; set; }
        [JsonProperty("3DRendering")]
        public _3DRendering _3DRendering { get; set; }
        public OfficeDocumentEditor OfficeDocumentEditor { get; set; }
        public BusinessInsight BusinessInsight { get; set; }
        public CassandraService CassandraService { get; set; }
        public DerivedFormatAccess DerivedFormatAccess { get; set; }
        /// <summary>
        /// Lowercase names such as netvibes, idfederation and mysolidworks carry no attribute and
        /// bind by name. Newtonsoft falls back to case-insensitive matching when no exact match
        /// exists.
        /// </summary>
        public Netvibes netvibes { get; set; }
        [JsonProperty("2DVectorization")]
        public _2DVectorization _2DVectorization { get; set; }
        [JsonProperty("3DComputeOrchestration")]
        public _3DComputeOrchestration _3DComputeOrchestration { get; set; }
        public WebContent WebContent { get; set; }
        /// <summary>
        /// The attribute text is the key written on serialization, so this entry is emitted in
        /// lowercase as 3dpassportnta. It stays distinct from the 3DPASSPORT key further down.
        /// </summary>
        [JsonProperty("3dpassportnta")]
        public _3dpassportnta _3dpassportnta { get; set; }
        public ConversionAdministration ConversionAdministration { get; set; }
        [JsonProperty("3DDrive")]
        public _3DDrive _3DDrive { get; set; }
        [JsonProperty("3DMESSAGING")]
        public _3DMESSAGING _3DMESSAGING { get; set; }
        public Grid Grid { get; set; }
        [JsonProperty("3DSEARCH")]
        public _3DSEARCH _3DSEARCH { get; set; }
        public CredentialLCMgt CredentialLCMgt { get; set; }
        public ExperienceModeling ExperienceModeling { get; set; }
        public Idfederation idfederation { get; set; }
        public EventPublishing EventPublishing { get; set; }
        [JsonProperty("3DCOMMENT")]
        public _3DCOMMENT _3DCOMMENT { get; set; }
        [JsonProperty("3DCheckNRepair")]
        public _3DCheckNRepair _3DCheckNRepair { get; set; }
        public Channels Channels { get; set; }
        public Engineering Engineering { get; set; }
        [JsonProperty("3DLPR")]
        public _3DLPR _3DLPR { get; set; }
        [JsonProperty("3DXEngineeringApps")]
        public _3DXEngineeringApps _3DXEngineeringApps { get; set; }
        [JsonProperty("6WTAG")]
        public _6WTAG _6WTAG { get; set; }
        public ExperienceModellingApps ExperienceModellingApps { get; set; }
        public DistributedFileStore DistributedFileStore { get; set; }
        public Mysolidworks mysolidworks { get; set; }
        [JsonProperty("3DVisuContentJobMgmt")]
        public _3DVisuContentJobMgmt _3DVisuContentJobMgmt { get; set; }
        public SemanticExtract SemanticExtract { get; set; }
        [JsonProperty("3DNotifications")]
        public _3DNotifications _3DNotifications { get; set; }
        public XDraftSight xDraftSight { get; set; }
        [JsonProperty("3DBusinessAutomation")]
        public _3DBusinessAutomation _3DBusinessAutomation { get; set; }
        [JsonProperty("3DEdu")]
        public _3DEdu _3DEdu { get; set; }
        public DrivesHub DrivesHub { get; set; }
        public DSLSFailOver DSLSFailOver { get; set; }
        public My3DEXPERIENCE My3DEXPERIENCE { get; set; }
        [JsonProperty("3DPLAN")]
        public _3DPLAN _3DPLAN { get; set; }
        public ConfigRuleSolver ConfigRuleSolver { get; set; }
        public DSLS DSLS { get; set; }
        [JsonProperty("3DDesignLinux")]
        public _3DDesignLinux _3DDesignLinux { get; set; }
        public IECLB IECLB { get; set; }
        [JsonProperty("3DPASSPORT")]
        public _3DPASSPORT _3DPASSPORT { get; set; }
        public SCDataMgt SCDataMgt { get; set; }
        [JsonProperty("3DScenePrep")]
        public _3DScenePrep _3DScenePrep { get; set; }
    }
}
