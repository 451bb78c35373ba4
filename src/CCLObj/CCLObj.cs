using System;
using System.Collections.Generic;
using System.Globalization;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.Exceptions;
using RENRALIO.GeometryNET;
using RENRALIO.GeometryNET.Common;

namespace RENRALIO.CCLObj
{
    /// <summary>
    /// Entry points of the schema model: the primitive types, the registered schema locaters and
    /// the schema lookup that asks them, and the helpers for full schema and class names.
    /// </summary>
    public static class CCLObj
    {
        #region Primitive types

        private static readonly IECPrimitiveType s_integerType = new ECPrimitiveType("int", typeof(int));
        private static readonly IECPrimitiveType s_longType = new ECPrimitiveType("long", typeof(long));
        private static readonly IECPrimitiveType s_stringType = new ECPrimitiveType("string", typeof(string));
        private static readonly IECPrimitiveType s_booleanType = new ECPrimitiveType("boolean", typeof(bool));
        private static readonly IECPrimitiveType s_dateTimeType = new ECPrimitiveType("dateTime", typeof(DateTime));
        private static readonly IECPrimitiveType s_doubleType = new ECPrimitiveType("double", typeof(double));
        private static readonly IECPrimitiveType s_pointType = new ECPrimitiveType("point3d", typeof(DPoint3d));
        private static readonly IECPrimitiveType s_point2dType = new ECPrimitiveType("point2d", typeof(DPoint2d));
        private static readonly IECPrimitiveType s_binaryType = new ECPrimitiveType("binary", typeof(byte[]));

        /// <summary>
        /// The 32-bit integer type.
        /// </summary>
        public static IECPrimitiveType IntegerType
        {
            get { return s_integerType; }
        }

        /// <summary>
        /// The 64-bit integer type.
        /// </summary>
        public static IECPrimitiveType LongType
        {
            get { return s_longType; }
        }

        /// <summary>
        /// The string type.
        /// </summary>
        public static IECPrimitiveType StringType
        {
            get { return s_stringType; }
        }

        /// <summary>
        /// The boolean type.
        /// </summary>
        public static IECPrimitiveType BooleanType
        {
            get { return s_booleanType; }
        }

        /// <summary>
        /// The date and time type.
        /// </summary>
        public static IECPrimitiveType DateTimeType
        {
            get { return s_dateTimeType; }
        }

        /// <summary>
        /// The double precision floating point type.
        /// </summary>
        public static IECPrimitiveType DoubleType
        {
            get { return s_doubleType; }
        }

        /// <summary>
        /// The three-dimensional point type.
        /// </summary>
        public static IECPrimitiveType PointType
        {
            get { return s_pointType; }
        }

        /// <summary>
        /// The two-dimensional point type.
        /// </summary>
        public static IECPrimitiveType Point2dType
        {
            get { return s_point2dType; }
        }

        /// <summary>
        /// The binary (byte array) type.
        /// </summary>
        public static IECPrimitiveType BinaryType
        {
            get { return s_binaryType; }
        }

        /// <summary>
        /// The geometry types, named after the geometry interface of their values.
        /// </summary>
        public static class GeometryType
        {
            private static readonly IECType s_iGeometry = new ECPrimitiveType(typeof(IGeometry).FullName, typeof(IGeometry));

            /// <summary>
            /// The type of any geometry value; it is an <see cref="IECPrimitiveType"/>.
            /// </summary>
            public static IECType IGeometry
            {
                get { return s_iGeometry; }
            }
        }

        /// <summary>
        /// Returns the primitive type of the given name, or null when no primitive type has that
        /// name.
        /// </summary>
        internal static IECPrimitiveType FindPrimitiveType(string typeName)
        {
            IECPrimitiveType[] types = new IECPrimitiveType[]
            {
                s_integerType, s_longType, s_stringType, s_booleanType, s_dateTimeType,
                s_doubleType, s_pointType, s_point2dType, s_binaryType, (IECPrimitiveType)GeometryType.IGeometry
            };
            foreach (IECPrimitiveType type in types)
            {
                if (type.Name == typeName)
                {
                    return type;
                }
            }
            return null;
        }

        #endregion

        #region Schema locaters

        private static readonly List<ICCFWorkLocater> s_locaters = new List<ICCFWorkLocater> { new Standards.StandardSchemaLocater() };
        private static readonly object s_locatersLock = new object();

        /// <summary>
        /// Registers every schema locater that the loaded extensions offer as a shared
        /// implementation of <see cref="ICCFWorkLocater"/>. Locaters already registered are not
        /// added again, so this can run more than once.
        /// </summary>
        public static void Initialize()
        {
            foreach (ICCFWorkLocater locater in ExtensionDirectory.GetSharedImplementationsOf<ICCFWorkLocater>())
            {
                AddSchemaLocater(locater);
            }
        }

        /// <summary>
        /// Registers a schema locater that <see cref="LocateSchema"/> will ask. A locater is
        /// registered at most once.
        /// </summary>
        public static void AddSchemaLocater(ICCFWorkLocater locater)
        {
            if (locater == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("locater"));
            }

            lock (s_locatersLock)
            {
                if (!s_locaters.Contains(locater))
                {
                    s_locaters.Add(locater);
                }
            }
        }

        /// <summary>
        /// Tells whether the locater is registered.
        /// </summary>
        public static bool IsSchemaLocaterRegistered(ICCFWorkLocater locater)
        {
            lock (s_locatersLock)
            {
                return s_locaters.Contains(locater);
            }
        }

        /// <summary>
        /// Locates a schema by its full name ("Name.MM.mm") or by its name alone; a name without a
        /// version accepts any version, preferring the latest.
        /// The schemas that the context holds (an <see cref="ICCFWork"/>, a collection of schemas,
        /// or the schema of the class of an <see cref="ICCLInstance"/>) and the parent schema are
        /// searched first, then the schemas those refer to. Then the locaters are asked: those of a <see cref="SchemaLocaterContext"/> in their
        /// order, then the registered locaters by descending <see cref="ICCFWorkLocater.GetPriority"/>;
        /// a locater with a negative priority for the context is not asked. The first schema
        /// found whose version satisfies the match type is returned, or null.
        /// </summary>
        /// <param name="schemaFullName">The full name, or the name, of the schema.</param>
        /// <param name="matchType">How the version of the schema found must match the one asked for.</param>
        /// <param name="parentSchema">The schema that refers to the one located, or null.</param>
        /// <param name="schemaContext">The context of the lookup, for example a repository connection, or null.</param>
        public static ICCFWork LocateSchema(string schemaFullName, SchemaMatchType matchType, ICCFWork parentSchema, object schemaContext)
        {
            if (string.IsNullOrEmpty(schemaFullName))
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("schemaFullName"));
            }

            string name;
            int major;
            int minor;
            if (!TryParseFullCCLName(schemaFullName, out name, out major, out minor))
            {
                matchType = SchemaMatchType.Latest;
            }

            List<ICCFWork> contextSchemas = GetContextSchemas(parentSchema, schemaContext);
            ICCFWork schema = SelectSchema(contextSchemas, name, major, minor, matchType);
            if (schema == null && contextSchemas.Count > 0)
            {
                schema = SelectSchema(AddReferencedSchemas(contextSchemas), name, major, minor, matchType);
            }
            if (schema != null)
            {
                return schema;
            }

            foreach (ICCFWorkLocater locater in GetLocaters(schemaContext))
            {
                schema = locater.LocateSchema(name, major, minor, matchType, parentSchema, schemaContext);
                if (schema != null && IsMatch(schema, name, major, minor, matchType))
                {
                    return schema;
                }
            }

            return null;
        }

        /// <summary>
        /// Tells whether the schema has the name and a version that satisfies the match type.
        /// </summary>
        internal static bool IsMatch(ICCFWork schema, string name, int major, int minor, SchemaMatchType matchType)
        {
            if (schema.Name != name)
            {
                return false;
            }

            switch (matchType)
            {
                case SchemaMatchType.Exact:
                    return schema.VersionMajor == major && schema.VersionMinor == minor;
                case SchemaMatchType.LatestReadCompatible:
                    return schema.VersionMajor == major && schema.VersionMinor >= minor;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns the candidate that matches best: for an exact match the first one with that
        /// version, otherwise the one with the highest version among those that match.
        /// </summary>
        private static ICCFWork SelectSchema(IEnumerable<ICCFWork> candidates, string name, int major, int minor, SchemaMatchType matchType)
        {
            ICCFWork best = null;
            foreach (ICCFWork candidate in candidates)
            {
                if (!IsMatch(candidate, name, major, minor, matchType))
                {
                    continue;
                }

                if (matchType == SchemaMatchType.Exact)
                {
                    return candidate;
                }

                if (best == null
                    || candidate.VersionMajor > best.VersionMajor
                    || (candidate.VersionMajor == best.VersionMajor && candidate.VersionMinor > best.VersionMinor))
                {
                    best = candidate;
                }
            }
            return best;
        }

        /// <summary>
        /// Lists the schemas held by the context and the parent schema.
        /// </summary>
        private static List<ICCFWork> GetContextSchemas(ICCFWork parentSchema, object schemaContext)
        {
            List<ICCFWork> schemas = new List<ICCFWork>();
            ICCFWork contextSchema = schemaContext as ICCFWork;
            IEnumerable<ICCFWork> contextSchemas = schemaContext as IEnumerable<ICCFWork>;
            ICCLInstance contextInstance = schemaContext as ICCLInstance;
            if (contextSchema != null)
            {
                schemas.Add(contextSchema);
            }
            else if (contextSchemas != null)
            {
                schemas.AddRange(contextSchemas);
            }
            else if (contextInstance != null && contextInstance.ClassDefinition != null)
            {
                schemas.Add(contextInstance.ClassDefinition.Schema);
            }

            if (parentSchema != null)
            {
                schemas.Add(parentSchema);
            }
            schemas.RemoveAll(delegate(ICCFWork schema) { return schema == null; });
            return schemas;
        }

        /// <summary>
        /// Returns the schemas followed by the schemas they refer to.
        /// </summary>
        private static List<ICCFWork> AddReferencedSchemas(List<ICCFWork> schemas)
        {
            List<ICCFWork> all = new List<ICCFWork>(schemas);
            foreach (ICCFWork schema in schemas)
            {
                foreach (ICCFWork referenced in CCFWorkHelper.GetReferencedSchemas(schema))
                {
                    if (!all.Contains(referenced))
                    {
                        all.Add(referenced);
                    }
                }
            }
            return all;
        }

        /// <summary>
        /// Lists the locaters to ask for the context, in the order they are asked.
        /// </summary>
        private static List<ICCFWorkLocater> GetLocaters(object schemaContext)
        {
            List<ICCFWorkLocater> locaters = new List<ICCFWorkLocater>();
            SchemaLocaterContext locaterContext = schemaContext as SchemaLocaterContext;
            if (locaterContext != null)
            {
                foreach (ICCFWorkLocater locater in locaterContext.Locaters)
                {
                    if (locater != null && !locaters.Contains(locater))
                    {
                        locaters.Add(locater);
                    }
                }
            }

            List<ICCFWorkLocater> registered;
            lock (s_locatersLock)
            {
                registered = new List<ICCFWorkLocater>(s_locaters);
            }

            // A stable sort by descending priority: locaters of equal priority keep the order in
            // which they were registered.
            List<KeyValuePair<int, ICCFWorkLocater>> prioritized = new List<KeyValuePair<int, ICCFWorkLocater>>();
            foreach (ICCFWorkLocater locater in registered)
            {
                int priority = locater.GetPriority(schemaContext);
                if (priority < 0 || locaters.Contains(locater))
                {
                    continue;
                }

                int index = 0;
                while (index < prioritized.Count && prioritized[index].Key >= priority)
                {
                    index++;
                }
                prioritized.Insert(index, new KeyValuePair<int, ICCFWorkLocater>(priority, locater));
            }

            foreach (KeyValuePair<int, ICCFWorkLocater> entry in prioritized)
            {
                locaters.Add(entry.Value);
            }
            return locaters;
        }

        #endregion

        #region Names

        /// <summary>
        /// Returns the full name of a schema: its name followed by the two-digit major and minor
        /// versions, for example "Name.01.00".
        /// </summary>
        public static string FormatFullCCLName(string name, int versionMajor, int versionMinor)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1:00}.{2:00}", name, versionMajor, versionMinor);
        }

        /// <summary>
        /// Splits the full name of a schema ("Name.MM.mm") into its name and versions. A name
        /// without versions is returned as it is, with both versions 0.
        /// </summary>
        public static void ParseFullCCLName(out string name, out int versionMajor, out int versionMinor, string fullName)
        {
            if (fullName == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("fullName"));
            }

            TryParseFullCCLName(fullName, out name, out versionMajor, out versionMinor);
        }

        /// <summary>
        /// Splits a full schema name; returns false, with the whole text as the name and both
        /// versions 0, when it ends in no ".major.minor" part.
        /// </summary>
        private static bool TryParseFullCCLName(string fullName, out string name, out int versionMajor, out int versionMinor)
        {
            int minorDot = fullName.LastIndexOf('.');
            int majorDot = minorDot > 0 ? fullName.LastIndexOf('.', minorDot - 1) : -1;
            if (majorDot > 0
                && int.TryParse(fullName.Substring(majorDot + 1, minorDot - majorDot - 1), NumberStyles.None, CultureInfo.InvariantCulture, out versionMajor)
                && int.TryParse(fullName.Substring(minorDot + 1), NumberStyles.None, CultureInfo.InvariantCulture, out versionMinor))
            {
                name = fullName.Substring(0, majorDot);
                return true;
            }

            name = fullName;
            versionMajor = 0;
            versionMinor = 0;
            return false;
        }

        /// <summary>
        /// Splits a class name qualified by its schema ("Schema:Class" or "Schema::Class", the
        /// schema by name or full name) into the class name and the schema name. Without a
        /// qualifier the schema name is null.
        /// </summary>
        public static void ParseClassName(out string className, out string schemaName, string fullClassName)
        {
            if (fullClassName == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("fullClassName"));
            }

            int separator = fullClassName.IndexOf("::", StringComparison.Ordinal);
            int separatorLength = 2;
            if (separator < 0)
            {
                separator = fullClassName.LastIndexOf(':');
                separatorLength = 1;
            }

            if (separator < 0)
            {
                className = fullClassName;
                schemaName = null;
                return;
            }

            schemaName = fullClassName.Substring(0, separator);
            className = fullClassName.Substring(separator + separatorLength);
        }

        /// <summary>
        /// Returns the class named by a plain or schema-qualified class name. A plain name is
        /// looked up in the given schema and the schemas it refers to, then in the schemas the
        /// context holds (see <see cref="LocateSchema"/>); a qualified name in the schema of that
        /// name, located through the context when it is not the given one. Throws
        /// <see cref="CCLObjException.SchemaNotFound"/> or <see cref="CCLObjException.ClassNotFound"/>
        /// when either is missing.
        /// </summary>
        public static ICCLan ResolveClass(string className, object schemaContext, ICCFWork schema)
        {
            string name;
            string schemaName;
            ParseClassName(out name, out schemaName, className);

            ICCLan ccLan;
            if (schemaName == null)
            {
                List<ICCFWork> roots = GetContextSchemas(schema, null);
                roots.AddRange(GetContextSchemas(null, schemaContext));
                ccLan = FindClass(roots, name) ?? FindClass(AddReferencedSchemas(roots), name);
            }
            else if (schema != null && (schema.Name == schemaName || schema.FullName == schemaName))
            {
                ccLan = schema.GetClass(name);
            }
            else
            {
                ICCFWork located = LocateSchema(schemaName, SchemaMatchType.Latest, schema, schemaContext);
                if (located == null)
                {
                    throw ThrowingPolicy.Apply(new CCLObjException.SchemaNotFound(schemaName));
                }
                ccLan = located.GetClass(name);
            }

            if (ccLan == null)
            {
                throw ThrowingPolicy.Apply(new CCLObjException.ClassNotFound(className));
            }
            return ccLan;
        }

        private static ICCLan FindClass(IEnumerable<ICCFWork> schemas, string className)
        {
            foreach (ICCFWork schema in schemas)
            {
                ICCLan ccLan = schema.GetClass(className);
                if (ccLan != null)
                {
                    return ccLan;
                }
            }
            return null;
        }

        #endregion
    }
}
