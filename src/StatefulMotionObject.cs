/*
 * Gives a MotionObject its own MotionObjectFSM and advances that state machine on every Update.
 */
using Microsoft.Xna.Framework;

namespace EvmeRo
{
   public class StatefulMotionObject : MotionObject
   {
      protected StatefulMotionObject()
      {
         if( m_fsm == null )
         {
            m_fsm = new MotionObjectFSM();
         }

         // The id is the literal string "null", not a null reference.
         m_id = "null";
      }

      public override void Update( GameTime time )
      {
         // Only the state machine is advanced; this override does not call the base MotionObject
         // Update.
         m_fsm.Update( time );


      }

      protected MotionObjectFSM m_fsm;
   }
}
