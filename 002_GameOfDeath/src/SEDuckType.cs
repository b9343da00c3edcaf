/*
 * Lists ShouldDuck, ShouldCauseDuck and None; ShouldDuck is 0, the default.
 */
namespace GameOfDeath {
    public enum SEDuckType { ShouldDuck, ShouldCauseDuck, None };
}
