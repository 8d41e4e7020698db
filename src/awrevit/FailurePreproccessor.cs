/*
 * Removes room-not-placed energy analysis warnings, but only in transactions named "EAM", and
 * leaves every other failure alone. It always returns Continue, so the transaction goes on.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace awrevit
{
	public class FailurePreproccessor : IFailuresPreprocessor
	{
		public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
		{
			// Stays empty unless the name matches.
			IList<FailureMessageAccessor> failures = new List<FailureMessageAccessor>();
			string tname = failuresAccessor.GetTransactionName();
			if (tname == "EAM")
			{
				failures = failuresAccessor.GetFailureMessages();
				foreach (FailureMessageAccessor fma in failures)
				{
					FailureDefinitionId failureId = fma.GetFailureDefinitionId();
					if (failureId == BuiltInFailures.EnergyAnalysisFailures.RoomNotPlacedWarn)
					{
						failuresAccessor.DeleteWarning(fma);
					}
				}
			}

			return FailureProcessingResult.Continue;
		}
	}
}
