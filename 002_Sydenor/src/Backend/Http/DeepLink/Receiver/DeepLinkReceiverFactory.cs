namespace Sydenor.Backend.Http.DeepLink.Receiver
{
   /// <summary>
   ///    Creates the deep link receiver for the current platform
   /// </summary>
   public static class DeepLinkReceiverFactory
   {
      /// <summary>
      /// Always returns the Windows receiver; BasicDeepLinkReceiver is not chosen here.
      /// </summary>
      public static IDeepLinkReceiver CreateReceiver()
      {
         return new WindowsDeepLinkReceiver();
      }
   }
}
