/*
 * Update service for the old model that never reports an update as needed, always reports one as
 * possible, and throws NotSupportedException if asked to run it.
 */
using System;

namespace Model.Services.Old
{
    public class Updater : Model.Services.Updater
    {
        public override bool NeedToUpdate(string path)
        {
            return false;
        }

        public override bool CanUpdate(string path)
        {
            return true;
        }

        public override void Run(string path)
        {
            throw new NotSupportedException();
        }
    }
}
