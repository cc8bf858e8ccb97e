namespace EvmeRo
{
   // holder for the storage device state shared by Game1 and PhysicsWorld
   public class StorageDeviceManager
   {
   }
}
