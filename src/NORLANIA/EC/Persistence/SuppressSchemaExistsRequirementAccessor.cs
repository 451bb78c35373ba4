/*
 * Declares a boolean named-value accessor keyed by its own type, adding no members.
 */
using System.Data.SqlClient;
using System.Resources;
using System.Windows.Forms;

namespace NORLANIA.EC.Persistence
{
    public class SuppressSchemaExistsRequirementAccessor : RENRALIO.Collections.NamedValueAccessor<SuppressSchemaExistsRequirementAccessor, bool>
	{

	}
}
