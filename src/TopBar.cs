/*
 * Refreshes the top bar's fuel, money, diamond and level display from Account.instance.
 * UpdateTopBar writes the money and diamond labels at once unless the value has grown since the
 * last value shown; in that case it plays the start tween instead. ContinueCashAnimation and
 * ContinueDiamondAnimation then write and store the new value and play the end tween.
 */
using UnityEngine;

public class TopBar : MonoBehaviour {

	//Top Bar
    public dfLabel FuelBar;
    public dfLabel LevelText;
    public dfProgressBar Level;
    public dfLabel Credits;
    public dfLabel Diamonds;
	
	//Money animation
	public dfTweenVector2 cashAnimationStart;
	public dfTweenVector2 cashAnimationEnd;
	public dfTweenVector2 diamondAnimationStart;
	public dfTweenVector2 diamondAnimationEnd;
	
	//Cash Animation stuff
	int prevCash = -1;
	int prevDiamonds = -1;

    //Back
    public dfButton BackButton;
	
	public dfLabel currentRaceDoekoez;

	public void UpdateTopBar ()
	{
		FuelBar.Text = Account.instance.Fuel + "/10";
		
		// Animates only when a positive earlier value has grown: 100 to 150 plays the tween, while
		// 0 to 150 or 150 to 100 is written at once. prevCash is not updated on this path, so the
		// label keeps the old value until ContinueCashAnimation runs.
		if (prevCash > 0 && prevCash < Account.instance.Money + Account.instance.currentRaceDoekoez)
		{
			StartCashAnimation();
		}
		else
		{
			Credits.Text = Account.instance.ConvertMoney(Account.instance.Money + Account.instance.currentRaceDoekoez);
			prevCash = Account.instance.Money + Account.instance.currentRaceDoekoez;
		}
		
		if (prevDiamonds > 0 && prevDiamonds < Account.instance.Diamonds)
		{
			StartDiamondAnimation();
		}
		else
		{
			Diamonds.Text = Account.instance.ConvertMoney(Account.instance.Diamonds);
			prevDiamonds = Account.instance.Diamonds;
		}
			
		LevelText.Text = Account.instance.PlayerLevel.ToString();

		// This value is overwritten below with Experience over PlayerLevel * ExpPerLevel: 450 XP
		// at level 3 with 200 per level gives 450 / 600 = 0.75.
		Level.Value = Account.instance.Experience / 100;

		if (currentRaceDoekoez != null)
			currentRaceDoekoez.Text = "+ " + Account.instance.ConvertMoney(Account.instance.currentRaceDoekoez);

		int nextLevelXP = Account.instance.PlayerLevel * Account.instance.ExpPerLevel;

		Level.Value = (Account.instance.Experience / (float)nextLevelXP);
	}
	
	public void StartCashAnimation()
	{
		cashAnimationStart.Play();
	}
	
	public void ContinueCashAnimation()
	{
		Credits.Text = Account.instance.ConvertMoney(Account.instance.Money + Account.instance.currentRaceDoekoez);
		prevCash = Account.instance.Money + Account.instance.currentRaceDoekoez;
		cashAnimationEnd.Play();
	}
	
	public void StartDiamondAnimation()
	{
		diamondAnimationStart.Play();
	}
	
	public void ContinueDiamondAnimation()
	{
		Diamonds.Text = Account.instance.ConvertMoney(Account.instance.Diamonds);
		prevDiamonds = Account.instance.Diamonds;
		diamondAnimationEnd.Play();
	}
}
