/*
 * Joins every trial item's rich text, in item order, into one string without separators.
 */
using System.Linq;
using System.Text;

namespace QuateVia.adaptation {
  public static class TrialExtensions {
    public static string getTexts(this Trial trial) {
      var sb = new StringBuilder();
      foreach (var item in trial.Items) {
        sb.Append(item.RichText);
      }
      return sb.ToString();
    }
  }
}
