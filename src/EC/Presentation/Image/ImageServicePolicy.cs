using System.Runtime.Serialization;
using RENRALIO.ECSystem;

namespace RENRALIO.EC.Presentation.Image
{
    //-----------------------------------------------------------------------------
    // ImageServicePolicy
    // 
    //-----------------------------------------------------------------------------
    [DataContract]
    public class ImageServicePolicy : ECPolicy
    {
        //
        // Class variables
        //
        private static ImageServicePolicy s_defaultPolicy = InitializeImageServicePolicy();

        //
        // Class methods
        //

        //====================================================================
        // InitializeImageServicePolicy() 
        //====================================================================
        /// <summary>
        /// Private static helper method to initialize the singleton Image Service Policy object
        /// </summary>
        /// <returns>Return instance of ImageServicePolicy</returns>
        private static  ImageServicePolicy InitializeImageServicePolicy()
        {
            // Built once when the type is initialized and then made read-only, so every caller of
            // DefaultPolicy receives this same instance and cannot change it.
            ImageServicePolicy retVal =  new ImageServicePolicy();
            retVal.SetReadOnly();
            return retVal;
        }

        //
        // Class properties
        // 

        //====================================================================
        // DefaultPolicy 
        //====================================================================
        /// <summary>
        /// Returns the default policy object for the Image Service 
        /// </summary>
        internal static ImageServicePolicy DefaultPolicy
        {
            get 
            {
                // The returned object is read-only; a caller that needs different settings should
                // build a new ImageServicePolicy rather than change this one.
                return s_defaultPolicy;
            }
        }

        //
        // Class methods
        //

        //====================================================================
        // ImageServicePolicy - default constructor
        //====================================================================
        /// <summary>Initializes a new instance of Image Service Policy object</summary>
        public ImageServicePolicy()
        {
        }

        //====================================================================
        // ImageServicePolicy - secondary constructor
        //====================================================================
        /// <summary>Initializes a new instance of Image Service Policy object</summary>
        /// <param name="policyEnforcement">Policy enforcement.</param>
        public ImageServicePolicy(ECPolicyEnforcement policyEnforcement) : base(policyEnforcement)
        {
        }

        //
        // Inner classes
        //

        //-------------------------------------------------------------------------
        // PolicyAssertionNames 
        //-------------------------------------------------------------------------
        // insures that the static class constructor initializes the default policy object
        [ECPolicyAssertionNames()]
        public static class PolicyAssertionNames
        {
            //====================================================================
            // PolicyAssertionNames() - static constructor
            //====================================================================
            /// <summary>Static Constructor to Initialize Default Policy</summary>
            static PolicyAssertionNames()
            {
                // We just need to make sure that the policy object is instantiated
                new ImageServicePolicy();
            }
        }
    } // class  ImageServicePolicy : ECPolicy
} // RENRALIO.EC.Presentation.Image
