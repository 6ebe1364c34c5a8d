/*
 * A group enemy that moves a set of VultureScreechers children, looked up by the names "left",
 * "right" and "back". On wake it picks a random spin speed and starts a sequence that keeps
 * advancing the group's target angle. The custom intro plays the "Intro2" pattern, switches the
 * children's animation along the way, then makes them vulnerable. When idle, every unfrozen child
 * fires roughly every 5 seconds. Attacks send the children out one by one, with a later
 * wake-to-attack gap of over 20 seconds turning the attack into an exit.
 */
using UnityEngine;
using System.Collections;

public class VultureScreechersGroup : EnemyGroup
{
    int mAttackerCount;
    
    /// <summary>
    /// Replaced on every wake by a random magnitude of 0.3 to 0.4 with a random sign.
    /// </summary>
    float mAngleSpeed = 10000;
    float mShootInterval;
    float mSpawnTime;
    
    protected override void OnWake(bool firstTime)
    {
        if (mDefault == null) mDefault = DoDefaultSequence;
        if (mRetreat == null) mRetreat = RetreatLogic;
        if (mCustom == null) mCustom = DoCustomIntroSequence;
        if (mIdle == null) mIdle = IdleLogic;
        if (mAttack == null) mAttack = AttackLogic;
        
        base.OnWake(firstTime);

        mAngleSpeed = Random.Range(0.3f, 0.4f);
        if (Random.Range(0f, 1f) < 0.5f)
        {
            mAngleSpeed = -mAngleSpeed;
        }

        mShootInterval = 0;

		// Children are placed once before the spin starts, so they begin at the group's current
		// pose.
		UpdateChildPositions();
		UpdateMgr.Inst.StartSequence(this, DoSpin());
		mSpawnTime = UpdateMgr.Inst.time;
    }

	IEnumerator DoSpin()
	{
		while(true)
		{
	        // The angle grows without limit: at 0.35 per second the target moves 3.5 after 10 s.
	        mTargetDistV += mAngleSpeed * UpdateMgr.Inst.deltaTime;
	        yield return null;
	    }
    }
    
    protected IEnumerator DoCustomIntroSequence()
    {          
        AttackPattern pattern = GetAttackPattern("Intro2");
        
		StartAttackPattern(pattern, true, true);
		
	    while(true)
	    {
		    float cur = MoveAttackPattern(pattern, 1);
		    if (cur < 0) { break; }
		    else 
		    {
				UpdateChildPositions();
			    pattern.DBG_Draw(this);

				// At 40% of the pattern the children switch to flying; at 80% they stop rotating.
				if (pattern.IsAt (0.4f))
				{
					for(int i = 0; i < children.Length; i++)
					{
						VultureScreechers child = children[i].instance as VultureScreechers;
						if (child != null) 
						{
							child.PlayFly();
						}
					}
				}


				if (pattern.IsAt (0.8f))
				{
					for(int i = 0; i < children.Length; i++)
					{
						VultureScreechers child = children[i].instance as VultureScreechers;
						if (child != null) 
						{
							child.StopRotate();
						}
					}
				}
			    yield return null;
		    }
		}
		
		EndAttackPattern(pattern);
        
        
        
        
		
		// After the intro, the first VultureScreechers child found starts the enemy intro, and the
		// sound is played by the child in the first slot.
		EndCustomIntro();
		if( enemyIntro )
		{
			for(int i = 0; i < children.Length; i++)
			{
				VultureScreechers child = children[i].instance as VultureScreechers;
				if (child != null) 
				{
					child.StartEnemyIntro(true);
					break;
				}
			}
			if( children[0] != null )
			{
				VultureScreechers SFXmule = children[0].instance as VultureScreechers;
				if( SFXmule != null )
				{
					SFXmule.PlayIntroSFX();
				}
			}

			enemyIntro = false;
		}
		// Children become vulnerable only once the intro pattern has finished.
		for(int i = 0; i < children.Length; i++)
		{
			Enemy child = children[i].instance;
			if (child != null) 
			{
				child.SetVulnerable(true);
			}
		}


    }
    
    protected IEnumerator IdleLogic()
    {
        while(true)
        {
            mShootInterval += UpdateMgr.Inst.deltaTime;

            if (mShootInterval > 5f)
            {
                for(int i = 0; i < children.Length; i++)
                {
                    Enemy enemy = children[i].instance;
                    if (enemy != null && !enemy.IsFrozen) enemy.Shoot(0);
                }

                // Resetting to 0.1 instead of 0 means the next volley comes 4.9 s later.
                mShootInterval = 0.1f;
            }
            
			yield return null;
		}
    }
    
    protected IEnumerator AttackLogic(string attackPattern)
    {
	    ChildEnemy left = GetChild("left");
	    ChildEnemy right = GetChild("right");
	    ChildEnemy back = GetChild("back");
	    
	    // Over 20 s since the last wake, every child is sent the "exit" attack, which ends with
	    // each child removing itself.
	    bool exit = UpdateMgr.Inst.time - mSpawnTime > 20;
	    
	    if (exit)
	    {
		    string attack = "exit";
		    // Children launch in the order back, right, left, 0.5 s apart; a missing child is
		    // skipped without waiting.
		    if (back != null && back.instance != null)
		    {
				back.instance.Attack(attack, false);
				yield return WaitTimer.Wait(0.5f);
		    }
		    
		    if (right != null && right.instance != null)
		    {
				right.instance.Attack(attack, false);
				yield return WaitTimer.Wait(0.5f);
		    }
		    
		    if (left != null && left.instance != null)
		    {
				left.instance.Attack(attack, false);
				yield return WaitTimer.Wait(0.5f);
		    }
		    // Child positions keep updating each frame until every child's attack is done, and
		    // only then does the group attack end.
		    while(!AreAllChildAttacksFinished())
		    {
				UpdateChildPositions();
				yield return null;
		    }
		    EndAttack();
		}
		else
		{
		    string attack = "dragon1";
		    // A coin flip picks "dragon1" or "dragon2", and all children use the same pattern.
		    if (Random.Range(0f, 1f) > 0.5f) attack = "dragon2";
		    if (back != null && back.instance != null)
		    {
				back.instance.Attack(attack, false);
				yield return WaitTimer.Wait(0.5f);
		    }
		    
		    if (right != null && right.instance != null)
		    {
				right.instance.Attack(attack, false);
				yield return WaitTimer.Wait(0.5f);
		    }
		    
		    if (left != null && left.instance != null)
		    {
				left.instance.Attack(attack, false);
				yield return WaitTimer.Wait(0.5f);
		    }
		    while(!AreAllChildAttacksFinished())
		    {
				UpdateChildPositions();
				yield return null;
		    }
		    EndAttack();
	    }
    }
}
