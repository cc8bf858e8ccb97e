using System;

namespace EvmeRo
{
   // passed to storage device selector events; the handler sets how to respond
   public class StorageDeviceEventArgs : EventArgs
   {
      public StorageDeviceSelectorEventResponse EventResponse { get; set; }
   }
}
