/*
 * Describes one step of a database change: it runs inside a given transaction, gives a text
 * description built from that transaction and the database specs, and names an icon kind.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;

namespace Velvizo.Database.Impact
{
public interface IImpactStep
  {
  void Execute(ITransaction tx);
  string GetDescription(ITransaction tx, IDatabaseSpecs dbSpecs);
  ImpactStepIcon Icon { get; }
  }
}
