using System;

namespace DalviLio.UpdateStrategy
{
    internal sealed class UpdateStrategyFactory : IUpdateStrategyFactory
    {

        /// <summary>
        /// Lazy&lt;T&gt; with the default mode builds the instance once, thread-safely, on first
        /// access to Instance.
        /// </summary>
        private static readonly Lazy<UpdateStrategyFactory> lazy =
            new Lazy<UpdateStrategyFactory>(() => {
                return new UpdateStrategyFactory();
            });


        public static UpdateStrategyFactory Instance
        { get { return lazy.Value; } }


        private IUpdateStrategy _defaultUpdateStrategy = new LegacyUpdateStrategy();

        internal UpdateStrategyFactory() { }


        /// <summary>
        /// Only the legacy strategy is mapped; any other value gives null, so callers must
        /// check the result.
        /// </summary>
        public IUpdateStrategy GetUpdateStrategy(UPDATE_STRATEGIES strategy)
        {
            switch (strategy)
            {
                case UPDATE_STRATEGIES.LEGACY:
                    // Every call returns this same shared LegacyUpdateStrategy object, so it must
                    // not hold per-call state.
                    return _defaultUpdateStrategy;
                default:
                    return null;
            }
        }
    }
}
