// Stand-in for the clients of the facility side's back-end services (not available): the
// security and enterprise-information factories and the waiting-list workflow client, working on
// the in-memory FacadeStore.
using System;
using System.Linq;
using System.ServiceModel;
using MinoTia.HL7.ITS;
using TORSATRA.Facade.Data;
using TORSATRA.Facade.Services;
using TORSATRA.FaultContracts;

namespace TORSATRA.ServicesWrapper.Security
{
    public class SecurityFactory
    {
        public static SecurityFactory InstanceWindows { get; } = new SecurityFactory();

        /// <summary>The domain every id of this installation is rooted in.</summary>
        public string GetCurrentDomain()
        {
            return FacadeStore.Current.Domain;
        }
    }
}

namespace TORSATRA.ServicesWrapper.EIS
{
    public class EISFactory
    {
        public static EISFactory InstanceWindows { get; } = new EISFactory();

        public Division GetDivision(II id)
        {
            return FacadeStore.Current.Read(s => s.Divisions.FirstOrDefault(x => FacadeStore.Same(x.Id, id)));
        }
    }
}

namespace TORSATRA.ServicesWrapper.Proxy.WF
{
    /// <summary>
    /// The waiting-list workflow: a patient stands on a facility's waiting list once.
    /// </summary>
    public class TORSATRAWorkflowsWFIWaitingListFlowClient
    {
        /// <summary>The fault text of a refused workflow operation.</summary>
        public const string InvalidOperation = "The operation is not valid in the current state of the flow.";
        readonly FacadeStore store;

        public TORSATRAWorkflowsWFIWaitingListFlowClient(FacadeStore store)
        {
            this.store = store;
        }

        public void CreateWaitingListItem(WaitingListItem item, Facility facility)
        {
            store.Write(s =>
            {
                if (s.WaitingList.Any(x => x.Patient.Id.extension == item.Patient.Id.extension && FacadeStore.Same(x.Facility.Id, facility.Id)))
                {
                    throw new FaultException<GenericWFServiceFault>(new GenericWFServiceFault { ServiceFault = new WFInvalidOperation(InvalidOperation) });
                }
                var stored = FacadeStore.Copy(item);
                stored.Id = new II(s.Domain, Guid.NewGuid().ToString());
                stored.Facility = FacadeStore.Copy(facility);
                s.WaitingList.Add(stored);
            });
        }

        public void ModifyWaitingListItem(WaitingListItem item, Facility facility)
        {
            store.Write(s =>
            {
                var index = s.WaitingList.FindIndex(x => FacadeStore.Same(x.Id, item.Id));
                if (index < 0)
                {
                    throw new FaultException<GenericWFServiceFault>(new GenericWFServiceFault { ServiceFault = new WFInvalidOperation(InvalidOperation) });
                }
                s.WaitingList[index] = FacadeStore.Copy(item);
            });
        }
    }

    /// <summary>The transfer workflow's client; the program only names it, in fault messages.</summary>
    public class TORSATRAWorkflowsWFITransferFlowClient
    {
    }

    /// <summary>The bed-unavailable workflow's client; the program only names it, in fault messages.</summary>
    public class TORSATRAWorkflowsWFIBedUnavailableFlowClient
    {
    }
}

namespace TORSATRA.ServicesWrapper.BMService
{
    public static class TORSATRAFactory
    {
        public static BedManagerCacheClient BedManagerCacheClientFromWCF { get; } = new BedManagerCacheClient();
    }

    /// <summary>The bed manager's cache; the stand-in reads its store directly, so there is nothing to refresh.</summary>
    public class BedManagerCacheClient
    {
        public void RefreshCache()
        {
        }
    }
}
