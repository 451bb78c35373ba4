using System;
using RENRALIO.Collections;
using RENRALIO.ECSystem.Repository;

namespace RENRALIO.ECSystem
{
   /// <summary>
   /// Delegate for notifying clients about the loading of a container element.
   /// </summary>
   /// <param name="container"> the container supplying the element </param>
   /// <param name="elementInformation"> information about the element that was loaded. </param>
   public delegate void OnElementLoadHandler<T>(object container, ElementLoadedEventArgs<T> elementInformation);

}
