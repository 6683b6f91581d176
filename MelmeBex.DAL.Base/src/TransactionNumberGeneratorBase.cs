/*
 * Virtual hooks for handing out, committing and cancelling numbers per transaction type and sizing
 * an ID pool; each body only returns empty string, true, zero or false, or does nothing.
 */
namespace MelmeBex.DAL.Base
{
	using System;
	
	public class TransactionNumberGeneratorBase : System.Object {
		
		public virtual string GetNextNo(string transactType) {
			return string.Empty;
		}
		
		public virtual bool CommitedNo(string transactType, string id) {
			return true;
		}
		
		public virtual void CancelNo(string transactType, string id) {
		}
		
		public virtual void ReinitializeIDPool(string transactType, int poolSize) {
		}
		
		public virtual int GetPoolSize() {
			return default(int);
		}
		
		public virtual bool DeleteTransactionNumberByTransactionID(string transactID) {
			return default(bool);
		}
	}
}
