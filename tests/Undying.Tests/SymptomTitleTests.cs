using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;
using Xunit;

namespace Undying.Tests
{
    public class SymptomTitleTests : EngineTest
    {
        // A symptom's inform title and its plain title come from their own terms (no language is
        // loaded, so a term reads as itself).
        [Fact]
        public void ASymptomsTitleAndPlainTitleReadTheirOwnTerms()
        {
            var cough = new GameObject("Cough");
            var handler = cough.AddComponent<SymptomHandler>();
            SetField(handler, "titleTerm", "Debuff/Cough/Title");
            SetField(handler, "plainTitleTerm", "Debuff/Cough/PlainTitle");
            LoadSymptoms(cough);

            Assert.Equal(("Debuff/Cough/Title", "Debuff/Cough/PlainTitle"),
                (AnlingService.GetSymptomTitle("Cough", SymptomLevelType.Normal), AnlingService.GetSymptomPlainTitle("Cough")));
        }
    }
}
