/*
 * Keeps one instance of each facility service as a static read-only property, and callers reach
 * the services through these properties, as the permission filters and Session_End do with
 * UserInterface. Each service is built over the value FacadeStore.Current has when it is created,
 * so all the services are handed the same store object.
 */
using TORSATRA.Facade.Services;

namespace TORSATRA.Facade
{
    /// <summary>
    /// The facility services the pages call. They are served by the stand-in in
    /// stubs/TORSATRA.Facade.Services (the back-end services are not available).
    /// </summary>
    public static class FacadeManager
    {
        /// <summary>
        /// All eleven initializers run together, in the order written, the first time FacadeManager
        /// is touched. Every caller then shares these same objects for the rest of the process.
        /// </summary>
        public static IUserFacade UserInterface { get; } = new UserService(FacadeStore.Current);
        public static IEntityFacade EntityInterface { get; } = new EntityService(FacadeStore.Current);
        public static IConfigurationFacade ConfigurationInterface { get; } = new ConfigurationService(FacadeStore.Current);
        public static IVocabularyFacade VocabularyInterface { get; } = new VocabularyService(FacadeStore.Current);
        public static IWorkflowFacade WorkflowInterface { get; } = new WorkflowService(FacadeStore.Current);
        public static IADTFacade ADTInterface { get; } = new ADTService(FacadeStore.Current);
        public static IReportsFacade ReportsInterface { get; } = new ReportsService(FacadeStore.Current);
        public static IIconFacade IconInterface { get; } = new IconService(FacadeStore.Current);
        public static IBedFacade BedInterface { get; } = new BedService(FacadeStore.Current);
        public static IVistAIntegrationFacade VistAIntegrationInterface { get; } = new VistAIntegrationService(FacadeStore.Current);
        public static IDiversionFacade DiversionInterface { get; } = new DiversionService(FacadeStore.Current);
    }
}
