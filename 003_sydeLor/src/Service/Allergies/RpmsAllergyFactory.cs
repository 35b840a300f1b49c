/*
 * Static entry point that forwards allergy retrieval to one shared data provider. The provider is
 * created on first use as an RpmsAllergyDataProvider, unless SetAllergyDataProvider installed
 * another one first. Setting it to null makes the next call create a fresh default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using sydeLor.Service.Allergies;
using sydeLor.ViewModel.Allergies;

namespace sydeLor.Service.Allergies
{
    public static class RpmsAllergyFactory
    {
        private static IRecordDataProvider<RPMSAdverseViewModel> _instance;

        private static IRecordDataProvider<RPMSAdverseViewModel> Instance
        {
            get
            {
                return _instance ?? (_instance = GetDefault());
            }
        }

        public static List<RPMSAdverseViewModel> RetrieveAll(DetailsMode detailsMode = DetailsMode.Sync)
        {
            // ToList forces the provider's sequence, so callers always get a materialized list.
            return Instance.RetrieveAll(detailsMode).ToList();
        }

        public static void RetrieveAllAsync(SynchronizationContext context, Action<IList<RPMSAdverseViewModel>> stubsRetrieved, Action completed = null)
        {
            Instance.RetrieveAllAsync(context, stubsRetrieved, completed);
        }

        public static RPMSAdverseViewModel RetrieveOne(string ien, DetailsMode detailsMode = DetailsMode.Sync)
        {
            return Instance.RetrieveOne(ien, detailsMode);
        }

        public static void SetAllergyDataProvider(IRecordDataProvider<RPMSAdverseViewModel> provider)
        {
            // Replaces the provider for all later calls; the previous provider is not disposed
            // here.
            _instance = provider;
        }

        private static IRecordDataProvider<RPMSAdverseViewModel> GetDefault() => new RpmsAllergyDataProvider();
    }
}
