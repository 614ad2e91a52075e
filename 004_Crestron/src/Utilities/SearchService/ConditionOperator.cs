/*
 * Defines search condition operators with explicit values 0 to 10, so reordering members leaves
 * their numbers unchanged. Every member except Equal and In carries a Description.
 */
using System.ComponentModel;

namespace Crestron.Utilities.SearchService
{
    public enum ConditionOperator
    {
        Equal =0,
        In =1,
        /// <summary>
        /// Each Description string starts with a space, and that space stays in any text built from
        /// it.
        /// </summary>
        [Description(" Date greater than equal")]
        DateGE = 2,
        [Description(" Date less than equal")]
        DateLE =3,
        [Description(" Date greater than")]
        DateGT = 4,
        [Description(" Date less than")]
        DateLT = 5,        
        [Description(" Less than equeal")]
        Le = 6,
        [Description(" Greater than equeal")]
        Ge = 7,
        [Description(" Not equeal")]
        Ne = 8,        
        [Description(" Greater than")]
        Gt = 9,
        [Description(" Less than")]
        Lt = 10
    }
}
