namespace EvmeRo
{
   // owner of the game's user interface, built by Game1 over the screen element manager
   public class UIManager
   {
      public UIManager( ref ScreenElementMgr se_mgr )
      {
         m_se_mgr = se_mgr;
      }

      private ScreenElementMgr m_se_mgr;
   }
}
