using System.Resources;

namespace EvmeRo {
  #region DELEGATES

  /*
   * screen animation end callback funtion
   */
  public delegate void ScreenAnimCallback(string id);

  /*
   * scrim animation end callback function
   */
  public delegate void ScrimAnimCallback(string id);

  /*
   * text animation end callback function
   */
  public delegate void TextAnimCallback(string id);

  ///<summary>
  ///signature of any callback that the UI may trigger
  ///</summary>
  public delegate void UIMenuEvent(UIMenu.EMenuEventType type, string id);

  /*
   * motion object's state change callback function 
   */
  public delegate bool OnStateChange(EMotionObjectFSMState state);

  /*
   * callback to handle UI focus changes 
   */
  public delegate void UIFocusCallback(string focus_id, string unfocus_id);

  /*
   * UI input callback
   */
  public delegate bool HandleInput(InputEvent input_event);
  #endregion

  #region ENUM

  /*
   * Response to a storage device selector event.
   * 'None'   there is nothing to do except start the game.
   * 'Prompt' there is a notification to address first
   * 'Force'  the request must be handled.
   */
  public enum StorageDeviceSelectorEventResponse {
    /// <summary>
    /// None has the value 0, so a default or unassigned response reads as None. Keep it first
    /// unless that default should change.
    /// </summary>
    None,
    Prompt,
    Force
  }

  /*
   * State of the FSM within a MotionObject
   * Stopped   - motion object is Stopped, possibly at the end of a cycle or animation sequence.
   * Entering  - motion object is entering the scene, performing its attention demanding effect.
   * Running   - motion object is running, performing a standing behavior that is less attention demanding.
   * Exiting   - Same as entering, but in reverse. Pouring into its history.
   * 
   */
  public enum EMotionObjectFSMState {
    /// <summary>
    /// STOPPED has the value 0, so a default state is STOPPED. Values follow declaration order, so
    /// inserting or reordering members renumbers every member after the change.
    /// </summary>
    STOPPED,
    ENTERING,
    RUNNING,
    EXITING
  } 

  #endregion

}
