/*
 * Builds the schema pieces for the StandardValues custom attribute. CreateProxyEditorSchema finds
 * the installed editor schema and returns a new schema object with the same name, version and
 * namespace prefix. CreateStandardValuesClass then defines the attribute class in a given schema,
 * with a MustBeFromList flag and a ValueMap array whose element class and length callback come
 * from the caller.
 */
using System.Diagnostics.CodeAnalysis;
using RENRALIO.Exceptions;
using RENRALIO.ECSystem;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Lightweight;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.CCLObj.Instance;

namespace RENRALIO.EC.Presentation.View
{
	internal static class StandardValuesClassHelper
	{
		internal const string EDITOR_SCHEMA_NAME = "EditorCustomAttributes";
		public static readonly string STANDARDVALUEDATA_ATTRIBUTE_NAME = 
			"StandardValues";
		public static readonly string VALUEMAP_CLASS_NAME = 
			"ValueMap";

		internal static CCFWork CreateProxyEditorSchema()
		{
			ICCFWork cclanEditorSchema = CCLObj.CCLObj.LocateSchema(
				EDITOR_SCHEMA_NAME, SchemaMatchType.VersionCompatible, null, null );
			if (cclanEditorSchema == null)
			{
				// A missing schema raises an error rather than returning null, so callers never
				// receive a null schema.
				throw ThrowingPolicy.Apply(
					new CCLObjException.SchemaNotFound(EDITOR_SCHEMA_NAME));
			}

			return new CCFWork(EDITOR_SCHEMA_NAME,
				cclanEditorSchema.VersionMajor, cclanEditorSchema.VersionMinor,
				cclanEditorSchema.NamespacePrefix);
		}

		internal static LightweightClass CreateStandardValuesClass(
			ICCFWork schema, LightweightClass valueMapClass,
			LightweightArrayType.CountDelegate countDelegate)
		{
			LightweightClass standardValuesClass = new LightweightClass(
				STANDARDVALUEDATA_ATTRIBUTE_NAME, false );

			standardValuesClass.Add( 
				new ECProperty( "MustBeFromList", CCLObj.CCLObj.BooleanType));

			// The array's element count is not stored; the count delegate is asked for it each
			// time, so the length comes from the caller's data.
			standardValuesClass.Add(
				new LightweightProperty( VALUEMAP_CLASS_NAME,
					new LightweightArrayType( valueMapClass, countDelegate ), null ) );

			standardValuesClass.IsCustomAttribute = true;
			schema.AddClass( standardValuesClass );
			return standardValuesClass;
		}
	}
}
