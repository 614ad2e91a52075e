/*
 * Plain touch panel model mapping string keys to panel components; it derives from no base class
 * and carries no DatabaseDocument attribute.
 */
using System.Collections.Generic;
using Crestron.Utilities;
using Crestron.Utilities.Models;
using Crestron.Utilities.Models.ObjectComponents.TouchPanel;

namespace Crestron.Component.Models
{

    public class TouchPanel
    {
        #region TouchPanel

        public Dictionary<string, Crestron.Utilities.Models.ObjectComponents.TouchPanel.Panels> Panels { get; set;}

        #endregion

        #region Version Control
        string CurrentVersion = "2.0.1";
        #endregion
    }
}
