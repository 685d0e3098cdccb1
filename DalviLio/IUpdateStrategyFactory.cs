/*
 * Maps an UPDATE_STRATEGIES value, of which only LEGACY exists, to a strategy.
 */
namespace DalviLio {
  internal interface IUpdateStrategyFactory {
    IUpdateStrategy GetUpdateStrategy(UPDATE_STRATEGIES strategy);
  }
}
