/*
 * Three activity base classes detect when saved state is being restored into a different process
 * from the one that saved it. On save, each writes the current process id into the bundle under a
 * fixed key. On create, a saved id that differs from the current one means the process was
 * recreated, so the base OnCreate runs with no state and an AppKilledException is thrown instead
 * of restoring. The three copies are identical except for their base type: PopupActivity, the
 * platform Activity, and AndroidX FragmentActivity.
 */
using Android.App;
using Android.OS;
using BrilaNor.Core.Services;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Droid.Utils;

namespace BrilaNor.XNative.Droid.Activities
{
    public class BaseCompatActivity : PopupActivity
    {
        protected override void OnCreate(Bundle savedInstanceState) {
            // A null bundle (a fresh start) or a bundle without the key is treated as a normal
            // start.
            if(AppWasKilled(savedInstanceState)){
                // Android requires the base OnCreate to run before the activity can fail. Passing
                // null keeps the stale saved state from being restored.
                base.OnCreate(null);
                throw new AppKilledException(this);
            }

            base.OnCreate(savedInstanceState);
        }
        
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // The base class writes its own state first, then the pid stamp is added. AppWasKilled
            // compares against this stamp on the next create.
            outState.PutInt(INSTANCE_PID_KEY, Process.MyPid());
        }
        
        private const string INSTANCE_PID_KEY = "instance-pid";
        private bool AppWasKilled(Bundle savedInstanceState) {
            if(savedInstanceState == null)
                return false;

            var pid = savedInstanceState.GetInt(INSTANCE_PID_KEY, -1);
            // The -1 default means the key was never written. For example, saved 1234 with current
            // 5678 returns true, while saved 1234 with current 1234 returns false.
            return pid != -1 && pid != Process.MyPid();
        }
    }
    
    /// <summary>
    /// Same pid check as BaseCompatActivity, for screens built on the plain platform Activity.
    /// </summary>
    public class BaseActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState) {
            if(AppWasKilled(savedInstanceState)){
                base.OnCreate(null);
                throw new AppKilledException(this);
            }

            base.OnCreate(savedInstanceState);
        }
        
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutInt(INSTANCE_PID_KEY, Process.MyPid());
        }
        
        private const string INSTANCE_PID_KEY = "instance-pid";
        private bool AppWasKilled(Bundle savedInstanceState) {
            if(savedInstanceState == null)
                return false;

            var pid = savedInstanceState.GetInt(INSTANCE_PID_KEY, -1);
            return pid != -1 && pid != Process.MyPid();
        }
    }
    
    /// <summary>
    /// Same pid check again, for screens that need AndroidX fragment support.
    /// </summary>
    public class BaseFragmentActivity : AndroidX.Fragment.App.FragmentActivity
    {
        protected override void OnCreate(Bundle savedInstanceState) {
            if(AppWasKilled(savedInstanceState)){
                base.OnCreate(null);
                throw new AppKilledException(this);
            }

            base.OnCreate(savedInstanceState);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutInt(INSTANCE_PID_KEY, Process.MyPid());
        }

        private const string INSTANCE_PID_KEY = "instance-pid";
        private bool AppWasKilled(Bundle savedInstanceState) {
            if(savedInstanceState == null)
                return false;

            var pid = savedInstanceState.GetInt(INSTANCE_PID_KEY, -1);
            return pid != -1 && pid != Process.MyPid();
        }
    }
}
