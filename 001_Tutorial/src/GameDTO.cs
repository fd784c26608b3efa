/*
 * Plain data holder for one game listing: id, both nicknames, scenario, skill level, style, age
 * and turn length.
 */
using CombatMissionCommon;
using System;

public class GameDTO
{
    public int Id { get; set; }
    public string CreatorNickname { get; set; }
    public string OpponentNickname { get; set; }
    public string ScenarioName { get; set; }
    public SkillLevel SkillLevel { get; set; }
    public Style Style { get; set; }
    public TimeSpan Age { get; set; }
    public float TurnLength { get; set; }
}
