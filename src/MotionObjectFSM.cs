using Microsoft.Xna.Framework;

namespace EvmeRo
{
   // the finite-state machine inside a StatefulMotionObject: STOPPED, ENTERING, RUNNING, EXITING
   public class MotionObjectFSM
   {
      public MotionObjectFSM()
      {
         m_state = EMotionObjectFSMState.STOPPED;
         m_state_time = 0.0f;
      }

      public void Update( GameTime time )
      {
         m_state_time += (float)time.ElapsedGameTime.TotalSeconds;
      }

      private EMotionObjectFSMState m_state;
      private float m_state_time;
   }
}
