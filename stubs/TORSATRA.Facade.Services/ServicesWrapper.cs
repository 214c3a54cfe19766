// Stand-in for the clients of the facility side's back-end services (not available): the
// security and enterprise-information factories, the waiting-list workflow client and the bed
// manager's clients, working on the in-memory FacadeStore.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using MinoTia.HL7.ITS;
using TORSATRA.Facade.Data;
using TORSATRA.Facade.Services;
using TORSATRA.FaultContracts;

namespace TORSATRA.ServicesWrapper.Security
{
    /// <summary>The security service.</summary>
    public interface ISecurityFacade
    {
        string GetCurrentDomain();
    }

    public class SecurityFactory : ISecurityFacade
    {
        public static SecurityFactory InstanceWindows { get; } = new SecurityFactory();

        /// <summary>The same service as InstanceWindows.</summary>
        public static ISecurityFacade Instance
        {
            get { return InstanceWindows; }
        }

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

        /// <summary>The same service as InstanceWindows.</summary>
        public static EISFactory Instance
        {
            get { return InstanceWindows; }
        }

        public Facility GetFacilityByCode(string code)
        {
            return new EntityService(FacadeStore.Current).GetFacilityByCode(code);
        }

        public Division GetDivision(II id)
        {
            return FacadeStore.Current.Read(s => s.Divisions.Values.SelectMany(x => x).FirstOrDefault(x => FacadeStore.Same(x.Id, id)));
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

        /// <summary>Not inlined, so its frame stays in a refusal's stack trace, where callers look for it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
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

    /// <summary>
    /// The transfer workflow: a request from a facility, edited while it waits, then closed by its
    /// disposition.
    /// </summary>
    public class TORSATRAWorkflowsWFITransferFlowClient
    {
        readonly FacadeStore store;

        public TORSATRAWorkflowsWFITransferFlowClient(FacadeStore store)
        {
            this.store = store;
        }

        public II CreateTransferRequest(Transfer transfer, Facility facilityFrom)
        {
            var stored = FacadeStore.Copy(transfer);
            stored.Patient = new Patient { Id = transfer.Patient.Id };
            stored.FacilityFrom = new Facility { Id = facilityFrom.Id };
            store.Write(s =>
            {
                stored.Id = new II(s.Domain, Guid.NewGuid().ToString());
                s.Transfers.Add(stored);
            });
            return FacadeStore.Copy(stored.Id);
        }

        public void UpdateTransferRequest(Transfer transfer, Facility facilityFrom)
        {
            store.Write(s =>
            {
                var stored = s.Transfers.First(x => FacadeStore.Same(x.Id, transfer.Id));
                stored.Patient = new Patient { Id = transfer.Patient.Id };
                stored.FacilityFrom = new Facility { Id = facilityFrom.Id };
                stored.Era = transfer.Era;
                stored.Contract = transfer.Contract;
                stored.Speciality = transfer.Speciality;
                stored.Diagnosis = transfer.Diagnosis;
                stored.CurrentLocation = transfer.CurrentLocation;
                stored.Comment = transfer.Comment;
                stored.AdmissionDate = transfer.AdmissionDate;
                stored.RequestedDate = transfer.RequestedDate;
                stored.IsNationalWaitList = transfer.IsNationalWaitList;
                stored.Edited = transfer.Edited;
                stored.LastEditBy = transfer.LastEditBy;
            });
        }

        public void CreateTransferEvent(Transfer disposition, Facility facility)
        {
            store.Write(s =>
            {
                var stored = s.Transfers.First(x => FacadeStore.Same(x.Id, disposition.Parent.Id));
                stored.Disposition = disposition.Disposition;
                stored.DispositionDate = disposition.DispositionDate;
                stored.FacilityTo = disposition.FacilityTo == null ? null : new Facility { Id = disposition.FacilityTo.Id };
                stored.DischargeComment = disposition.DischargeComment;
                stored.Edited = disposition.Edited;
                stored.LastEditBy = disposition.LastEditBy;
            });
        }
    }

    /// <summary>The bed-unavailable workflow: a bed's unavailability ends when it is cancelled.</summary>
    public class TORSATRAWorkflowsWFIBedUnavailableFlowClient
    {
        readonly FacadeStore store;

        public TORSATRAWorkflowsWFIBedUnavailableFlowClient(FacadeStore store)
        {
            this.store = store;
        }

        public void CancelBedUnavailable(BedUnavailable bedUnavailable, Facility facility)
        {
            store.Write(s =>
            {
                var stored = s.BedUnavailables.First(x => FacadeStore.Same(x.Id, bedUnavailable.Id));
                stored.CanceledBy = bedUnavailable.CanceledBy;
                stored.CanceledDate = bedUnavailable.CanceledDate;
                stored.EditedBy = bedUnavailable.EditedBy;
                stored.EditedDate = bedUnavailable.EditedDate;
                stored.OutOfServiceVistA = bedUnavailable.OutOfServiceVistA;
            });
        }
    }
}

namespace TORSATRA.ServicesWrapper.BMService
{
    public static class TORSATRAFactory
    {
        public static BedManagerCacheClient BedManagerCacheClientFromWCF { get; } = new BedManagerCacheClient();
        public static BedManagerOperationsClient BedManagerOperationsClient { get; } = new BedManagerOperationsClient(FacadeStore.Current);
    }

    /// <summary>A bed-clean request as the bed manager's operations take it; its dates in UTC.</summary>
    public class BedCleaningOperation
    {
        public string Id { get; set; }
        public string AcceptedBy { get; set; }
        public DateTime? AcceptedDate { get; set; }
        public string CompletedBy { get; set; }
        public DateTime? CompletedDate { get; set; }
        public string LastEditedBy { get; set; }
        public DateTime? LastEditDate { get; set; }
    }

    /// <summary>The bed manager's operations, writing to the store that the bed services read.</summary>
    public class BedManagerOperationsClient
    {
        readonly FacadeStore store;

        public BedManagerOperationsClient(FacadeStore store)
        {
            this.store = store;
        }

        public void UpdateBedCleaningOperation(BedCleaningOperation operation)
        {
            store.Write(s =>
            {
                var stored = s.BedCleans.First(x => x.Id.extension == operation.Id);
                stored.AcceptedBy = operation.AcceptedBy;
                stored.AcceptedDate = operation.AcceptedDate;
                stored.CompletedBy = operation.CompletedBy;
                stored.CompletedDate = operation.CompletedDate;
                stored.LastEditedBy = operation.LastEditedBy;
                stored.LastEditDate = operation.LastEditDate;
            });
        }
    }

    /// <summary>The bed manager's cache; the stand-in reads its store directly, so there is nothing to refresh.</summary>
    public class BedManagerCacheClient
    {
        public void RefreshCache()
        {
        }
    }
}
