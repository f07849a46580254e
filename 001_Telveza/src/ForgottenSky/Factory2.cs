/*
 * Level script that only sets up text: on start it fills three journal entries, one of them given
 * as three separate strings, and when the next level is requested it loads Factory/Factory3.
 */
using Telveza.Gameplay;

namespace ForgottenSky
{
    public class Factory2 : Script
    {
        public override void Begin()
        {
            base.Begin();

            // Each array element is a separate string, with \n marking line breaks inside it.
            SetJournalText("PortalReference", new string[]
            {
                "The Enrichment Center\nreminds you that the\ncompanion cube cannot\nspeak.",
                "In the event that the\nweighted companion cube\ndoes speak, ...",
                "the Enrichment Center\nurges you to disregard\nits advice."
            });

            SetJournalText("Journal1", new string[]
            {
                "I hear odd noises\nfrom below...\nwhirring blades?"
            });

            SetJournalText("Journal2", new string[]
            {
                "The saws are deadly,\nbut they may yet\nprove useful."
            });
        }

        protected override void LoadNextLevel()
        {
            LoadLevel(string.Format("Factory/Factory3"));
        }
    }
}
