/*
 * Achievement for reaching a super-skill target: completion is Dir.acco.SuperSkill divided by the
 * target, and the description is translated with the target inserted.
 */
using UnityEngine;

public class SuperSkillAchievement : Achievement
{
    public float superSkillTarget;
    public string translationKey = "Achievement_X Super Skill"; // X is replaced by superSkillTarget

    public override int Order()
    {
        // Truncates toward zero; for example, a target of 29 gives order 10.
        return (int)(superSkillTarget / 2.9f);
    }

    public override float Completion()
    {
        return Dir.acco.SuperSkill/superSkillTarget;
    }

	public override string GetDescription()
	{
		return OurTools.Translate(translationKey, superSkillTarget.ToString("N0"));
    }
}
