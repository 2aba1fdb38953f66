/*
 * Builds the follow-up screen's questions as child objects, each a text label with a slider, and
 * returns the sliders' values in question order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// the follow-up question after a ranking: a confidence slider (0 to 1) for each question.
public class FollowUpScreenController : MonoBehaviour
{
    public TMP_Text questionText;

    private readonly List<Slider> sliders = new List<Slider>();

    public void EnableTopQuestion(string top, string rankingType)
    {
        SetQuestions("Rate your confidence from 0 to 1.", new List<string> { ConfidenceQuestion(top, "most", rankingType) });
    }

    public void EnableTopAndBotQuestion(string top, string bottom, string rankingType)
    {
        // Top item first, then bottom; 'Elephant' with rankingType 'large' asks 'How confident are
        // you that Elephant is the most large?'.
        SetQuestions("Rate your confidence from 0 to 1.", new List<string> { ConfidenceQuestion(top, "most", rankingType), ConfidenceQuestion(bottom, "least", rankingType) });
    }

    public void EnableScaledRanking(List<string> ranking)
    {
        SetQuestions("How confident are you of each item's place in your ranking, from 0 to 1?", ranking);
    }

    public List<float> GetResponses()
    {
        // One value a question, in the order the questions were given.
        return sliders.ConvertAll(s => s.value);
    }

    private static string ConfidenceQuestion(string item, string end, string rankingType)
    {
        return string.Format("How confident are you that {0} is the {1} {2}?", item, end, rankingType);
    }

    // one slider a question, labelled with it
    private void SetQuestions(string heading, List<string> questions)
    {
        questionText.text = heading;
        // The old sliders' objects are destroyed and the list is cleared, so GetResponses reads
        // only the current questions' sliders.
        foreach (Slider slider in sliders)
        {
            Destroy(slider.gameObject);
        }
        sliders.Clear();
        for (int i = 0; i < questions.Count; i++)
        {
            // Named 'Confidence 1', 'Confidence 2' and so on, in question order.
            GameObject sliderObject = new GameObject("Confidence " + (i + 1));
            sliderObject.transform.SetParent(transform);
            sliderObject.AddComponent<TextMeshProUGUI>().text = questions[i];
            sliders.Add(sliderObject.AddComponent<Slider>());
        }
    }
}
