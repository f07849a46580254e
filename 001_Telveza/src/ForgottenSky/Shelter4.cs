/*
 * Sets the level's journal text at start and names Shelter/Shelter5 as the next level. The Update
 * and DrawCustomText overrides add nothing beyond the base behaviour.
 */
using Telveza.Gameplay;
using Telveza.Application;
using Telveza.Utilities;

namespace ForgottenSky
{
  public class Shelter4 : Script
  {
    public override void Begin()
    {
      base.Begin();

      SetJournalText("Journal1", new string[] { "Do you even\nremember me?", "Do you curse\nmy name?", "My arm...\nbroken...\n", "I can barely\nhold the rope now." });
    }

    public override void Update()
    {
      base.Update();
    }

    protected override void DrawCustomText(Telveza.Visual.Renderer renderer, int w, int h)
    {
      base.DrawCustomText(renderer, w, h);
    }

    protected override void LoadNextLevel()
    {
      LoadLevel("Shelter/Shelter5");
    }
  }
}
