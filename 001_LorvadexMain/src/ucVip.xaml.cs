/*
 * Plain data items for combo boxes. One pairs a payment mode id with its display name; the other
 * holds a plan id, title, price and description.
 */
using System.Windows;
using System.Windows.Controls;
using AlbeDor;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using Serilog;
using Messagebox = System.Windows.MessageBox;
using System.Windows.Media.Effects;
using System.Web;
using System.Windows.Media.Animation;
using Newtonsoft.Json;

namespace LorvadexMain
{
    public class PayModeComboBoxItem
    {
        public string PayModeTypeId { get; set; }
        public string PayModeTypeName { get; set; }
        /// <summary>
        /// Returning the name makes a combo box that lists these items show it as the item text.
        /// </summary>
        public override string ToString()
        {
            return PayModeTypeName;
        }
    }

    public class PayRateComboBoxItem
    {
        public string PlanTypeId { get; set; }
        public string PayTitle { get; set; }
        public float Price { get; set; }
        public string Description { get; set; }
    }
}
