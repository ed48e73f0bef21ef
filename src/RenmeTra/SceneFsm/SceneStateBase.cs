/*
 * Adapts the SimpleFsm state callbacks for scene states. Enter, update, back-key and exit calls
 * are wrapped so that any exception moves the state to ErrorOccurred and is passed to the scene's
 * Facilitator. Frame updates run only while the state is Entered, and entry-to-exit time can be
 * logged when the facilitator asks for performance measurement.
 */
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Caltavik.SimpleFsm;
using Object = System.Object;

namespace RenmeTra.SceneFsm{
  public abstract class SceneStateBase : SimpleFsmState{
    private Stopwatch stopWatch;


    private enum StateStatus{
      WaitSceneInitialized,
      Entering,
      Entered,
      Exited,
      ErrorOccurred,
    }

    /// <summary>
    /// Flow is WaitSceneInitialized, then Entering and Entered, then Exited; ErrorOccurred can
    /// replace any of these.
    /// </summary>
    private StateStatus currentStateStatus;

    public abstract void OnEnterState(object parameter);
    public abstract void OnExitState();


    private StateStatus CurrentStateStatus{
      get { return currentStateStatus; }
      set{
        currentStateStatus = value;
      }
    }

    public bool IsExited{
      get { return CurrentStateStatus == StateStatus.Exited; }
    }

    protected T GetScene<T>() where T : SceneBase{
      // Casts the owning FSM component, which throws if it is not the requested scene type.
      return (T)Fsm.FsmComponent;
    }

    public override void OnEnter(object parameter){
      try {
        CurrentStateStatus = StateStatus.Entering;
        BeginRecordPerformanceWhenEnterState();

        OnEnterState(parameter);

        // Promoted only if still Entering, so an exit or error raised during OnEnterState keeps
        // its status.
        if (CurrentStateStatus == StateStatus.Entering){
          CurrentStateStatus = StateStatus.Entered;
        }
      }
      catch (Exception exception)
      {
        AcceptUnhandledExceptionInState(exception);
      }
    }

    public override void OnUpdate(){
      // Runs only while Entered, so once an error occurs no further frame updates happen.
      if (CurrentStateStatus == StateStatus.Entered){
        try {
          OnUpdateFrame();
        }
        catch (Exception exception)
        {
          AcceptUnhandledExceptionInState(exception);
        }
      }
    }

    public void AcceptPressedBackKey(){
      try{
        OnPressBackKey();
      }catch (Exception exception){
        AcceptUnhandledExceptionInState(exception);
      }
    }

    public override void OnExit(){
      // Set before OnExitState runs, so IsExited is already true during exit handling.
      CurrentStateStatus = StateStatus.Exited;

      try{
        OnExitState();
        // Timing is logged only when OnExitState did not throw.
        FinishRecordPerformanceWhenExitState();
      }
      catch (Exception exception){
        AcceptUnhandledExceptionInState(exception);
      }
    }

    private void AcceptUnhandledExceptionInState(Exception exception){
      CurrentStateStatus = StateStatus.ErrorOccurred;
      GetScene<SceneBase>().Facilitator.AcceptException(exception);
    }

    public virtual void OnUpdateFrame(){
    }


    private void BeginRecordPerformanceWhenEnterState(){
      if (!GetScene<SceneBase>().Facilitator.MeasureStatePerformance){
        return;
      }

      // Only started when measurement is enabled, so the exit log appears only in that case.
      stopWatch = Stopwatch.StartNew();
    }

    private void FinishRecordPerformanceWhenExitState(){
      if (stopWatch != null && stopWatch.IsRunning){
        stopWatch.Stop();
        // Logs, for example, "      [MyScene.MyState] 120ms".
        Debug.Log("      [" + GetScene<SceneBase>().GetType().Name + "." + GetType().Name + "] " + stopWatch.ElapsedMilliseconds + "ms");
        stopWatch = null;
      }
    }
  }
}
