using System;
using System.Configuration;
using System.ServiceModel.Configuration;

using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem.ServiceModel
{
  /// <summary>
  /// Configuration class for WCF in the ECSystem.
  /// </summary>
  public class ECServiceModelConfiguration
  {
    /// <summary>
    /// Gets the client endpoint element for the interface the specific interface type.
    /// </summary>
    /// <param name="contractType">The type of interface.</param>
    /// <returns></returns>
    public static ChannelEndpointElement GetClientEndpointForContract(Type contractType)
    {
      // Begin method guard
      if (contractType == null)
        throw ThrowingPolicy.Apply(new ArgumentNullException("contractType"));
      // End method guard

      // Get the configuration section
      ClientSection clientSection = ConfigurationManager.GetSection("system.serviceModel/client") as ClientSection;
      // Was the section found?
      if (clientSection == null)
      {
        // No, there is no client configuration
        return null;
      }

      // Find the configuration for this interface
      foreach (ChannelEndpointElement endpoint in clientSection.Endpoints)
      {
        // A match means the type implements an interface whose name equals the configured contract
        // name. Endpoints are scanned in file order, so the first matching one wins and later
        // endpoints for the same contract are never returned.
        if (contractType.GetInterface(endpoint.Contract) != null)
        {
          return endpoint;
        }
      }

      //Nothing supporting that contract type.
      return null;
    }

    /// <summary>
    /// Gets the binding for the specific endpoint config.
    /// </summary>
    /// <param name="endpoint">The endpoint config</param>
    /// <returns></returns>
    public static StandardBindingElement GetBindingForEndpoint(ChannelEndpointElement endpoint)
    {
      // Begin method guard
      if (endpoint == null)
        throw ThrowingPolicy.Apply(new ArgumentNullException("endpoint"));
      // End method guard

      BindingsSection bindingsSection = ConfigurationManager.GetSection("system.serviceModel/bindings") as BindingsSection;

      // A missing bindings section gives the same null as an unmatched binding, so callers cannot
      // tell the two cases apart.
      if (bindingsSection == null)
      {
        return null;
      }
      
      StandardBindingElement binding = null;

      // Only these three binding kinds are looked up. Any other binding kind, or a
      // bindingConfiguration name not declared under its kind, returns null.
      switch (endpoint.Binding)
      {
        case "wsDualHttpBinding":
          if (bindingsSection.WSDualHttpBinding.ContainsKey(endpoint.BindingConfiguration))
          {
            binding = bindingsSection.WSDualHttpBinding.Bindings[endpoint.BindingConfiguration];
          }
          break;
        case "wsHttpBinding":
          if (bindingsSection.WSHttpBinding.ContainsKey(endpoint.BindingConfiguration))
          {
            binding = bindingsSection.WSHttpBinding.Bindings[endpoint.BindingConfiguration];
          }
          break;
        case "netNamedPipeBinding":
          if (bindingsSection.NetNamedPipeBinding.ContainsKey(endpoint.BindingConfiguration))
          {
            binding = bindingsSection.NetNamedPipeBinding.Bindings[endpoint.BindingConfiguration];
          }
          break;
      }
      return binding;
    }
  }
}
