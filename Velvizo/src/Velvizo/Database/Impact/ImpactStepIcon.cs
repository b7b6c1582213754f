/*
 * Lists the icon kinds an IImpactStep reports through its Icon property: create, alter and drop.
 */
namespace Velvizo.Database.Impact
{
public enum ImpactStepIcon
  {
  Create,
  Alter,
  Drop
  }
}
