/*
 * Answers whether a feature is switched on, using fixed tables with one private switch per
 * provider. Each table maps a Features value to true or false, returning false for any value it
 * does not list. Both public methods answer for the same provider, chosen in code, so the other
 * two tables affect no result this class returns.
 */
namespace Common
{
    public class FeatureCfg
    {
        public enum Features
        {
            FEATURE_BRIDATIA,
            FEATURE_DEBUG_REPORT,
            FEATURE_AUTO_CONFIGURATION,
            FEATURE_FWU_BLOCKING,
            /// <summary>
            /// FEATURE_MAX falls to the default branch in all three tables, so it is never allowed.
            /// </summary>
            FEATURE_MAX
        };

        public enum Providers
        {
            PROVIDER_ALVOVIK,
            PROVIDER_ALE,
            PROVIDER_NEC
        };

        /// <summary>
        /// Returns a constant, but FeatCfg_IsAllowed picks its table separately, so changing the
        /// provider means changing both.
        /// </summary>
        public static Providers FeatCfg_GetProvider()
        {
            return Providers.PROVIDER_ALE; 
        }

        private static bool FeatureALVOVIK (Features f)    
        {
            switch (f)
            {
                case Features.FEATURE_BRIDATIA:
                case Features.FEATURE_DEBUG_REPORT:
                case Features.FEATURE_AUTO_CONFIGURATION:
                case Features.FEATURE_FWU_BLOCKING:
                    return true;

                default:
                    return false;
            };
        }

        /// <summary>
        /// Gives the same answer as FeatureALVOVIK for every Features value.
        /// </summary>
        private static bool FeatureALE (Features f)    
        {
            switch (f)
            {

                case Features.FEATURE_BRIDATIA:
                case Features.FEATURE_DEBUG_REPORT:
                case Features.FEATURE_AUTO_CONFIGURATION:
                case Features.FEATURE_FWU_BLOCKING:
                        return true;

                default:
                    return false;
            };
        }

        /// <summary>
        /// This provider enables only FEATURE_BRIDATIA.
        /// </summary>
        private static bool FeatureNEC (Features f)
        {
            switch (f)
            {
                case Features.FEATURE_BRIDATIA:

                    return true;

                default:
                    return false;
            };
        }

        /// <summary>
        /// Example: FEATURE_FWU_BLOCKING gives true and FEATURE_MAX gives false.
        /// </summary>
        public static bool FeatCfg_IsAllowed(Features f)
        {
            return FeatureALE(f);
        }
    }
}
