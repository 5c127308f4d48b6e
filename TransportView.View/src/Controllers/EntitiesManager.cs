/*
 * Loads every stored entity of seven types through repositories into in-memory containers at
 * construction, lets callers edit those containers, and writes their pending changes back inside
 * one transaction on Save. Save runs three passes over six of the containers: it saves new
 * (transient) entities, then saves already persisted ones, then deletes the ones queued for
 * removal. It commits, and only then asks each container to accept its changes. Run statuses are
 * loaded but are not written by Save or counted by IsModified.
 */
using System.Linq;
using ProjectBase.Domain.DomainModel;
using ProjectBase.Domain.PersistenceSupport;
using TransportView.Core.Domain;

namespace TransportView.View.Controllers
{
    public class EntitiesManager
    {
        /// <summary>
        /// Kept so that Save can ask for the repositories again instead of holding references to
        /// them between calls.
        /// </summary>
        private readonly IRepositoryFactory _repositoryFactory;
        
        #region Construction
        
        public EntitiesManager(IRepositoryFactory repositoryFactory)
        {
            _repositoryFactory = repositoryFactory;
            // Each repository is used here only for a single GetAll call, so constructing a
            // manager reads every stored entity of all seven types in one go.
            var clientsRepository = _repositoryFactory.GetDefaultRepository<Client>();
            var driversRepository = _repositoryFactory.GetDefaultRepository<Driver>();
            var runPointsRepository = _repositoryFactory.GetDefaultRepository<RunPoint>();
            var trucksRepository = _repositoryFactory.GetDefaultRepository<Truck>();
            var runsRepository = _repositoryFactory.GetDefaultRepository<Run>();
            var vatsRepository = _repositoryFactory.GetDefaultRepository<ValueAddedTax>();
            var runStatusesRepository = _repositoryFactory.GetDefaultRepository<RunStatus>();

            // RunStatuses is filled like the other containers, but IsModified and Save both leave
            // it out, so edits made to it are not persisted by this class.
            RunStatuses = new EntitiesContainer<RunStatus>(runStatusesRepository.GetAll());
            Clients = new EntitiesContainer<Client>(clientsRepository.GetAll());
            Drivers = new EntitiesContainer<Driver>(driversRepository.GetAll());
            RunPoints = new EntitiesContainer<RunPoint>(runPointsRepository.GetAll());
            Trucks = new EntitiesContainer<Truck>(trucksRepository.GetAll());
            Runs = new EntitiesContainer<Run>(runsRepository.GetAll());
            Vats = new EntitiesContainer<ValueAddedTax>(vatsRepository.GetAll());
        }
        #endregion

        #region Properties
        public EntitiesContainer<Client> Clients { get; private set; }
        public EntitiesContainer<Driver> Drivers { get; private set; }
        public EntitiesContainer<RunPoint> RunPoints { get; private set; }
        public EntitiesContainer<Truck> Trucks { get; private set; }
        public EntitiesContainer<Run> Runs { get; private set; }
        public EntitiesContainer<ValueAddedTax> Vats { get; private set; }
        public EntitiesContainer<RunStatus> RunStatuses { get; private set; }
        #endregion

        #region Public methods

        /// <summary>
        /// True when a saved list has changed since construction or the last Save.
        /// </summary>
        public bool IsModified()
        {
            // Covers the same six containers that Save writes; a change held only in RunStatuses
            // leaves this false.
            return Clients.IsModified || Drivers.IsModified || RunPoints.IsModified
                || Trucks.IsModified || Runs.IsModified || Vats.IsModified;
        }
        
        public void Save()
        {
            var clientsRepository = _repositoryFactory.GetDefaultRepository<Client>();
            var driversRepository = _repositoryFactory.GetDefaultRepository<Driver>();
            var runPointsRepository = _repositoryFactory.GetDefaultRepository<RunPoint>();
            var trucksRepository = _repositoryFactory.GetDefaultRepository<Truck>();
            var runsRepository = _repositoryFactory.GetDefaultRepository<Run>();
            var vatsRepository = _repositoryFactory.GetDefaultRepository<ValueAddedTax>();
            // The transaction is opened on the drivers repository's session manager, and every
            // write below for all six types runs inside this using block. If any call throws
            // before CommitTransaction, the commit and ApplyChanges are skipped, so the containers
            // keep their pending state.
            var sessionManager = driversRepository.SessionManager;
            using (sessionManager.BeginTransaction())
            {
                //создаем новых  в базе
                foreach (Client entity in Clients.PersistentEntities.Where(p => p.IsTransient()).ToList())
                {
                    clientsRepository.SaveOrUpdate(entity);
                }
                foreach (Driver entity in Drivers.PersistentEntities.Where(p => p.IsTransient()).ToList())
                {
                    driversRepository.SaveOrUpdate(entity);
                }
                foreach (RunPoint entity in RunPoints.PersistentEntities.Where(p => p.IsTransient()).ToList())
                {
                    runPointsRepository.SaveOrUpdate(entity);
                }
                foreach (Truck entity in Trucks.PersistentEntities.Where(p => p.IsTransient()).ToList())
                {
                    trucksRepository.SaveOrUpdate(entity);
                }
                foreach (Run entity in Runs.PersistentEntities.Where(p => p.IsTransient()).ToList())
                {
                    runsRepository.SaveOrUpdate(entity);
                }
                foreach (ValueAddedTax entity in Vats.PersistentEntities.Where(p => p.IsTransient()).ToList())
                {
                    vatsRepository.SaveOrUpdate(entity);
                }

                //обновляем
                foreach (Client entity in Clients.PersistentEntities.Where(p => !p.IsTransient()).ToList())
                {
                    clientsRepository.SaveOrUpdate(entity);
                }
                foreach (Driver entity in Drivers.PersistentEntities.Where(p => !p.IsTransient()).ToList())
                {
                    driversRepository.SaveOrUpdate(entity);
                }
                foreach (RunPoint entity in RunPoints.PersistentEntities.Where(p => !p.IsTransient()).ToList())
                {
                    runPointsRepository.SaveOrUpdate(entity);
                }
                foreach (Truck entity in Trucks.PersistentEntities.Where(p => !p.IsTransient()).ToList())
                {
                    trucksRepository.SaveOrUpdate(entity);
                }
                foreach (Run entity in Runs.PersistentEntities.Where(p => !p.IsTransient()).ToList())
                {
                    runsRepository.SaveOrUpdate(entity);
                }
                foreach (ValueAddedTax entity in Vats.PersistentEntities.Where(p => !p.IsTransient()).ToList())
                {
                    vatsRepository.SaveOrUpdate(entity);
                }

                //удаляем
                foreach (Run entity in Runs.RemovePendingEntities)
                {
                    runsRepository.Delete(entity);                    
                }
                foreach (Client entity in Clients.RemovePendingEntities)
                {
                    clientsRepository.Delete(entity);
                }
                foreach (Driver entity in Drivers.RemovePendingEntities)
                {
                    driversRepository.Delete(entity);
                }
                foreach (RunPoint entity in RunPoints.RemovePendingEntities)
                {
                    runPointsRepository.Delete(entity);
                }
                foreach (Truck entity in Trucks.RemovePendingEntities)
                {
                    trucksRepository.Delete(entity);
                }
                foreach (ValueAddedTax entity in Vats.RemovePendingEntities)
                {
                    vatsRepository.Delete(entity);
                }

                // The commit comes before ApplyChanges, so a container resets its pending state
                // only once the writes have been committed.
                sessionManager.CommitTransaction();

                //применяем изменения
                Clients.ApplyChanges();
                Drivers.ApplyChanges();
                RunPoints.ApplyChanges();
                Trucks.ApplyChanges();
                Runs.ApplyChanges();
                Vats.ApplyChanges();
            }
        }

        #endregion
    }
}
