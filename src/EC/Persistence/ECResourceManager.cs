namespace RENRALIO.EC.Persistence
{
	using RENRALIO.CCLObj.Instance;

	
	/// <summary>
	/// EC implementation of the <see href="http://java.sun.com/j2ee/j2sdkee/techdocs/api/javax/resource/spi/package-summary.html">J2EE Connector Architecture (JCA)
	/// Resource Adapter</see> specification. Instances of this class are used to manage the linking between a
	/// <see cref="ICCLInstance"/> instance and the EC information pertaining to it.
	/// </summary>
	/// <remarks>
	/// This class is roughly equivalent to a <see href="http://java.sun.com/j2ee/j2sdkee/techdocs/api/javax/resource/spi/ManagedConnectionFactory.html">javax.resource.spi.ManagedConnectionFactory</see>
	/// instance used by a J2EE server to help locate persistence information: the EC framework does not implement connectivety management mechanisms (connection pooling, security management,
	/// etc...): those mechanisms should be provided by third party application servers. It provides an interface containing a minimum set of methods required for tracking and
	/// accessing persistence information for instance objects from the schema that uses that <see cref="ECResourceManager">resource manager</see>.
	/// </remarks>
	public abstract class ECResourceManager
	{
		/// <summary>
		/// Method that returns <c>true</c> if and only if references to the objects managed by this
		/// ECResourceManager can be made based on their hash values.
		/// </summary>
		public abstract bool IsHashable();

		/// <summary>
		/// Method that can be called to get a hash-form of the indicated instance object 
		/// (the short string representation) should ever the manager not support this operation,
		/// <c>null</c> will be returned. 
		/// </summary>
		public abstract string GetHash( ICCLInstance instance );

		/// <summary>
		/// Initializes an instance of the <see cref="ECResourceManager"/> class.
		/// </summary>
		protected ECResourceManager()
		{}
	}
}
