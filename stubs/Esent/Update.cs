// Replacement of ManagedEsent (Microsoft.Isam.Esent.Interop), which no registry serves: a small
// in-memory ISAM with only the members the project calls.
// This file: Update, a prepared update that is dropped when it is disposed without Save.
using System;

namespace Microsoft.Isam.Esent.Interop
{
    public class Update : IDisposable
    {
        private readonly JET_SESID sesid;
        private readonly JET_TABLEID tableid;
        private bool prepared;

        public Update(JET_SESID sesid, JET_TABLEID tableid, JET_prep prep)
        {
            this.sesid = sesid;
            this.tableid = tableid;
            Api.JetPrepareUpdate(sesid, tableid, prep);
            this.prepared = true;
        }

        public void Save()
        {
            Api.JetUpdate(this.sesid, this.tableid);
            this.prepared = false;
        }

        public void Dispose()
        {
            if (this.prepared)
            {
                Api.CancelUpdate(this.sesid, this.tableid);
                this.prepared = false;
            }
        }
    }
}
