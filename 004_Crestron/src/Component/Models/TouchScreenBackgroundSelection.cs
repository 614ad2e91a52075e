/*
 * Defines twelve background choices: three CruxUi variants numbered 0 to 2, then nine further
 * named backgrounds numbered 3 to 11.
 */
namespace Crestron.Component.Models
{
    public enum TouchScreenBackgroundSelection
    {
        CruxUi1,
        CruxUi2,
        CruxUi3,
        Agriculture,
        Educational,
        Financial,
        Government,
        Hospitality,
        Law,
        OilAndGas,
        Pharmaceutical,
        Technology
    }
}
