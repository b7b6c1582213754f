/*
 * Deletes a batch of objects and then a batch of packages, running one sub-command per id and
 * collecting a result for each id instead of stopping at the first failure. Callers fill
 * Request.Objects and Request.Packages before calling Execute. Each object is deleted only when an
 * exclusive lock from the service is granted, while packages go straight to DropPackage. Each
 * finished id raises ProgressUpdate with a running count against the combined total.
 * Response.Success only reports that the batch ran, and the outcome for each id is kept in
 * Response.Objects and Response.Packages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Velvizo.Execution.Server.Front;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;

namespace Velvizo.ModelerEngine.Commands.Solution
{
    public sealed class DropObjects : ICommand
    {
        public RequestInfo Request { get; private set; }
        public ResposeInfo Response { get; private set; }
        private readonly IService _service;
        public IResponse GetResponse()
        {
            return Response;
        }

        /// <summary>
        /// Raised once per processed id, for objects and packages alike, carrying the current step
        /// number and the total.
        /// </summary>
        public event EventHandler<Velvizo.Database.Impact.ImpactStepEventArgs> ProgressUpdate;
        int _totalSteps;
        int _currentStep;

        [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Módulo singleton")]
        internal DropObjects(IService service)
        {
           Request = new RequestInfo();
           Response = new ResposeInfo();
           _service = service;
        }

        public void Execute()
        {
            // The total is fixed before any work starts, so 3 objects and 2 packages give 5 and
            // the events report 1/5 through 5/5.
            _totalSteps = Request.Objects.Count + Request.Packages.Count;
            _currentStep = 0;
            foreach (long objectId in Request.Objects)
            {
                DeleteObject(objectId);
            }

            // Packages are handled only after every object deletion in this batch, so each
            // DropPackage emptiness check runs after those deletions.
            foreach (long packageId in Request.Packages)
            {
                DeletePackage(packageId);
            }

            // Set to true even when some ids failed, so callers must read the ResultRow entries to
            // learn what was actually deleted.
            Response.Success = true;
        }

        private void DeletePackage(long packageId)
        {
            DropPackage dp = _service.CommandFactory.DropPackage();
            dp.Request.PackageId = packageId;
            _service.ExecuteDebug(dp);
            // Dictionary.Add throws on a key that is already present, so a package id listed twice
            // aborts Execute before Success is set; the same holds for object ids.
            Response.Packages.Add(
                packageId,
                new ResultRow()
                {
                    Deleted = dp.Response.Success,
                    ErrorMessage = dp.Response.UserErrorMessage
                });
            AdvanceProgress();
        }

        private void DeleteObject(long objectId)
        {
            // The lock is requested per object with DevObjectType.None. Whether or not it was
            // granted, the using block disposes the access object before progress advances.
            using (LockAccess access = _service.TryLock(DevObjectType.None, objectId))
            {
                if (access.LockAcquired)
                {
                    DeleteLockSuccess(objectId);
                }
                else
                {
                    // A refused lock records a failed row without running DropObject, and the
                    // batch continues with the next id.
                    DeleteLockFail(objectId);
                }
            }
            AdvanceProgress();
        }

        private void DeleteLockSuccess(long objectId)
        {
            DropObject dro = _service.CommandFactory.DropObject();
            dro.Request.ObjectId = objectId;
            _service.ExecuteDebug(dro);
            Response.Objects.Add(
                objectId,
                new ResultRow()
                {
                    Deleted = dro.Response.Success,
                    ErrorMessage = dro.Response.UserErrorMessage
                });
        }

        private void DeleteLockFail(long objectId)
        {
            Response.Objects.Add(
                objectId,
                new ResultRow()
                {
                    Deleted = false,
                    ErrorMessage = "Não foi possível obter acesso exclusivo a este objeto."
                });
        }

        private void AdvanceProgress()
        {
            // The counter advances before the subscriber check, so the step count stays correct
            // whether or not anyone is listening.
            _currentStep++;
            ProgressUpdate?.Invoke(this, new Database.Impact.ImpactStepEventArgs(
                _currentStep, _totalSteps));
        
        }

        public sealed class RequestInfo
        {
            public List<long> Objects { get; private set; }
            public List<long> Packages { get; private set; }

            public RequestInfo()
            {
                Objects = new List<long>();
                Packages = new List<long>();
            }
        }

        public sealed class ResposeInfo : IResponse
        {
            public Dictionary<long, ResultRow> Objects { get; private set; }
            public Dictionary<long, ResultRow> Packages { get; private set; }
            public bool Success { get; set; }
            public string UserErrorMessage { get; set; }

            public ResposeInfo()
            {
                Objects = new Dictionary<long, ResultRow>();
                Packages = new Dictionary<long, ResultRow>();
            }
        }

        public sealed class ResultRow
        {
            public bool Deleted { get; set; }
            public string ErrorMessage { get; set; }

        }

    }

}
