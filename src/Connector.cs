/*
 * Keeps one lazily created shared Connector that holds the IRem and ICos mediators so other code
 * can reach them through getInstance. Each mediator moves through set, get and clear, and
 * Dus.Assert checks the order: set only into an empty slot, get and clear only while it is filled.
 */
using Ixvera.Proglibs.Dus;
using Ixvera.IFace.Cosi;

namespace Ixvera.Ctlrsvc.AutoLogUpload {
public class Connector {

      private static Connector sInstance = null;
      private IRem mRemMediator;
      private ICos mCosMediator;

      /// <summary>
      /// Private, so instances come only from getInstance.
      /// </summary>
      private Connector() {
            Dus.Trace2("");
      }

      /// <summary>
      /// Creates the instance on the first call and returns that same object on every later call.
      /// </summary>
      public static Connector getInstance() {
            Dus.Trace2("");
            if( sInstance == null ) {
                  sInstance = new Connector();
            }
            return sInstance;
      }

      public void setRemMediator(IRem remMediator) {
            Dus.Trace2("");

            // Set only into an empty slot: replacing a mediator needs clearRemMediator first, or
            // this assertion fails.
            Dus.Assert(mRemMediator == null, "Rem mediator isn\'t null");
            mRemMediator = remMediator;
            // Checking after the assignment makes a null argument fail too.
            Dus.Assert(mRemMediator != null, "Rem mediator is null");
      }

      public IRem getRemMediator() {
            Dus.Trace2("");
            Dus.Assert(mRemMediator != null, "Rem mediator is null");
            return mRemMediator;
      }

      public void clearRemMediator() {
            Dus.Trace2("");

            // Clearing a slot that is already empty fails this assertion.
            Dus.Assert(mRemMediator != null, "Rem mediator is null");
            mRemMediator = null;
            Dus.Assert(mRemMediator == null, "Rem mediator isn\'t null");
      }

      public void setCosMediator(ICos cosMediator) {
            Dus.Trace2("");

            // Same set-once rule as setRemMediator.
            Dus.Assert(mCosMediator == null, "Cos mediator isn\'t null");
            mCosMediator = cosMediator;
            Dus.Assert(mCosMediator != null, "Cos mediator is null");
      }

      public ICos getCosMediator() {
            Dus.Trace2("");
            Dus.Assert(mCosMediator != null, "Cos mediator is null");
            return mCosMediator;
      }

      public void clearCosMediator() {
            Dus.Trace2("");

            Dus.Assert(mCosMediator != null, "Cos mediator is null");
            mCosMediator = null;
            Dus.Assert(mCosMediator == null, "Cos mediator isn\'t null");
      }
}
}
