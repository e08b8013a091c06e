using UnityEngine;
using Xunit;

public class LevelPiecesTests {
	[Fact]
	public void LadderHidesItsTopAtStartAndTogglesIt() {
		var s = new Scene();
		Ladder ladder = s.Add("Ladder").AddComponent<Ladder>();
		ladder.ladderTop = s.Add("Top", Vector3.up * 3, ladder.transform);
		s.Load();
		Assert.True(ladder.ladderTop.activeSelf);
		PlayerLoop.Step();
		Assert.False(ladder.ladderTop.activeSelf);
		ladder.ToggleTop(true);
		Assert.True(ladder.ladderTop.activeInHierarchy);
	}
}
