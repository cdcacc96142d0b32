/*
 * Writes a question and an answer into two labels, both in upper case.
 */
using UnityEngine;

public class GUIOptionQAContentDisplay : MonoBehaviour {

	void Update () {}
	
	public UILabel questionLabel;
	public UILabel answerLabel;
	public void SetValueOnQAContentDisplay(string _question, string _answer)
	{
		questionLabel.text = _question.ToUpper();
		answerLabel.text = _answer.ToUpper();
	}
}
