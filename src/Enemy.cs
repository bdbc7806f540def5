/*
 * Drives one enemy that patrols waypoints, investigates noises and glimpses of the player,
 * photographs the player once it has a clear sighting, and alerts nearby enemies. Start detaches
 * the child NavMeshAgent, and while the agent is enabled FixedUpdate drags the rigidbody to the
 * agent's position; four downward rays hold the body up through hover forces. Behaviour is held in
 * boolean flags (See, Lost, suspecting, isSitting, isRagdoll, follow, goingToHelp) that Update
 * reads each frame and that every coroutine checks each frame so it can stop early. Timed steps
 * are chained with Invoke by method name, StartAim → MakeShot → StartFlash → StartShot → Shot, and
 * the last three re-check the animator's Aim bool. Enemies reach each other through
 * Physics.OverlapSphere and the "Enemy" tag, calling StartAlarm, CallByBuddy, BuddySitting and
 * StandUp on one another.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using System.Collections;

using UnityEngine.Rendering;

public class Enemy : MonoBehaviour
{
    /// <summary>
    /// Seconds the enemy waits at a reached waypoint before follow is cleared and a new waypoint is
    /// picked.
    /// </summary>
    [SerializeField] private float WaitingTime = 5;
    /// <summary>
    /// While sitting, the indicator fill drops by deltaTime / EatingTime each frame, so a full fill
    /// of 1 drains in 60 seconds and then StandUp runs.
    /// </summary>
    private float EatingTime = 60;
    /// <summary>
    /// Reaction attacks when the player is within this distance and only grows suspicious when the
    /// player is farther away.
    /// </summary>
    private float minAlarmDistance = 50;
    /// <summary>
    /// GoToPos walks when under 10 units remain, trots above 10 and gallops above 50; AlarmGoTo
    /// always gallops.
    /// </summary>
    [SerializeField] public float WalkSpeed = 2;
    [SerializeField] public float TrotSpeed = 5;
    [SerializeField] public float GallopSpeed = 8;

    private float intensity = 80;

    /// <summary>
    /// Local corner points used by Hover; the call order in FixedUpdate ties them to
    /// HoovesManager.Hooves ids 0 to 3.
    /// </summary>
    private Vector3 BackRightOffset = new Vector3(0.47f, 0, -0.6f);

    private Vector3 BackLeftOffset = new Vector3(-0.47f, 0, -0.6f);

    private Vector3 FrontLeftOffset = new Vector3(-0.47f, 0, 0.6f);

    private Vector3 FrontRightOffset = new Vector3(0.47f, 0, 0.6f);

    /// <summary>
    /// Base lift per corner, divided by that corner's ray distance to the ground in Hover.
    /// </summary>
    private float UpForce = 85;

    /// <summary>
    /// Lerp factor per second used when turning toward the agent's heading or toward the player.
    /// </summary>
    private float YawSpeed = 4;

    private FieldOfVision Vision;
    private Camera PhotoCamera;

    [SerializeField]
    private GameObject Wall;
    [SerializeField]
    private bool WillNotGoOut;

    /// <summary>
    /// When set, this enemy holds intel and interrogating it reveals HeKnows's target indicator.
    /// </summary>
    [SerializeField]
    private Enemy HeKnows;
    [SerializeField]
    private int IntelNumber = 0;
    protected GameObject TargetIndicator;
    /// <summary>
    /// Separates the first reply to an interrogation from later repeats.
    /// </summary>
    bool told = false;

    private SoundsCtrl Sounds;
    public AudioSource audioSource;
    [SerializeField]
    private Transform[] Waypoints;

    private Image indicator;

    private GameManager GameManager;

    private FaceCtrl Face;
    [SerializeField]
    private GameObject Indicator;
    /// <summary>
    /// This enemy's own clone of Indicator; it stays null until the first suspicion or reaction
    /// creates it.
    /// </summary>
    private GameObject IndicatorBuff;
    [SerializeField]
    private Light flash;
    [SerializeField]
    private RenderTexture rt;
    [SerializeField] private RawImage image;
    [SerializeField]
    private Volume volume;

    [SerializeField] private SpriteRenderer RedFlashSprite;
    private Transform Player;
    private NavMeshAgent agent;

    private Vector3 oldPosition;

    /// <summary>
    /// Inspector switch that Update consumes once to sit down or stand up.
    /// </summary>
    [SerializeField]
    private bool sittoggle = false;
    private HoovesManager HoovesManager;
    private Rigidbody rig;
    private Animator anim;
    public bool isSitting = false;
    private bool isRagdoll = false;
    private bool See = false;
    private bool Lost = false;
    private bool isShoting = false;
    /// <summary>
    /// Set when the player is glimpsed beyond minAlarmDistance; it blocks patrolling and a second
    /// suspicion until GoToPos or an interruption clears it.
    /// </summary>
    private bool suspecting = false;
    /// <summary>
    /// Set by BuddySitting so the sitting-buddy calls that arrive every physics step are ignored
    /// until GoToPos or SusStare clears it.
    /// </summary>
    private bool goingToHelp = false;
    /// <summary>
    /// Handle to the current patrol or investigation coroutine, so an interruption can stop just
    /// that one.
    /// </summary>
    Coroutine coroutineBuff;

    /// <summary>
    /// True while a patrol leg runs or is blocked; Behaviour starts FollowWaypoints only while it
    /// is false.
    /// </summary>
    bool follow = false;
    public bool interrogated = false;
    /// <summary>
    /// Count of noise reports since the last HearingReset; more than 20 within one 0.5 second
    /// window raises an alarm.
    /// </summary>
    int hearing = 0;
    /// <summary>
    /// While true, HearSomething ignores noise; ResetAlarm clears it 10 seconds after it is raised.
    /// </summary>
    bool alarm = false;
   
    void Start()
    {
        Vision = this.transform.GetComponentInChildren<FieldOfVision>();
        TargetIndicator = this.transform.Find("TargetIndicator").gameObject;
        audioSource = this.transform.Find("Sounds").GetComponentInChildren<AudioSource>();
        Sounds = FindAnyObjectByType<SoundsCtrl>();
        // The first Image among the children serves as the sitting timer whose fillAmount
        // Behaviour drains.
        indicator = GetComponentInChildren<Image>();
        indicator.enabled = false;
        rig = GetComponent<Rigidbody>();
        agent = GetComponentInChildren<NavMeshAgent>();
        // Unparenting lets the agent move on its own; FixedUpdate then follows it with the
        // rigidbody instead of the agent carrying the body.
        agent.transform.parent = null;
        anim = GetComponent<Animator>();
        HoovesManager = GetComponent<HoovesManager>();
        Player = FindAnyObjectByType<PlayerControl>().transform;
        GameManager = FindAnyObjectByType<GameManager>();
        Face = GetComponent<FaceCtrl>();
        // The photo camera sits beside the red flash sprite and stays disabled until a shot is
        // taken.
        PhotoCamera = RedFlashSprite.transform.parent.Find("Camera").GetComponent<Camera>();
        PhotoCamera.enabled = false;
        
    }

    /// <summary>
    /// Returns the float given by Sounds.EnemySaying for the chosen line. An enemy with HeKnows
    /// gives the "do know" line once and the "told" line after that, and it moves the shared target
    /// only if its IntelNumber is higher. For example, with InterrogatedNumber 1 and IntelNumber 2,
    /// the first call sets the number to 2 and the target, and later calls leave both alone.
    /// </summary>
    public float Interrogate()
    {
        if(HeKnows != null)
        {
            if (GameManager.InterrogatedNumber < IntelNumber)
            {
                ActivateTargetIndicator();
            }
            if (!told)
            {
                told = true;
                return Sounds.EnemySaying(audioSource, SoundsCtrl.EnemyCall.InterrogationDoKnow);
            }
            return Sounds.EnemySaying(audioSource, SoundsCtrl.EnemyCall.InterrogationTold);
        }
        return Sounds.EnemySaying(audioSource, SoundsCtrl.EnemyCall.InterrogationNotKnow);
        
    }

    private void ActivateTargetIndicator()
    {
        // Storing the number first keeps a later enemy with equal or lower intel from overriding
        // this target.
        GameManager.InterrogatedNumber = IntelNumber;
        GameManager.SetInterrogateTarget(HeKnows.GetTargetIndicator());
    }

    /// <summary>
    /// Besides returning the indicator, it hides this enemy's Wall when one is assigned, opening
    /// the way to it.
    /// </summary>
    public GameObject GetTargetIndicator(){
        if(Wall != null){
            Wall.SetActive(false);
        }
        return TargetIndicator;
    }
    /// <summary>
    /// Undoes every part of a shot in progress; it runs whenever aiming turns out to be off or the
    /// enemy is interrupted.
    /// </summary>
    private void ResetShot()
    {
        flash.enabled = false;
        isShoting = false;
        PhotoCamera.enabled = false;
        anim.SetBool("Aim", false);
        RedFlashSprite.GetComponentInParent<LookAtIt>().enabled = false;
    }
    /// <summary>
    /// Runs 0.1 seconds after StartShot and saves what the photo camera rendered into the displayed
    /// RawImage. Damage is sent only when Vision reports the player in view: a flat 0.1 beyond 40
    /// units, otherwise (20 - dist / 3) * 0.1. For example, 30 units gives (20 - 10) * 0.1 = 1.0, 0
    /// units gives 2.0, and 40 units gives about 0.67.
    /// </summary>
    private void Shot()
    {

        if(anim.GetBool("Aim"))
        {
            if(GameManager.isEnd)
            {
                return;
            }
            // ReadPixels copies from the active RenderTexture, so rt must be made active before
            // the read.
            RenderTexture.active = rt;
            Texture2D tex = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            tex.Apply();
            // Destroys the previous texture so each shot does not leave another Texture2D behind.
            Destroy(image.texture);
            image.texture = tex;
            SaySomething();
            if (Vision.IsView)
            {
                float dist = Vector3.Distance(this.transform.position, Player.position);
                if (dist > 40)
                {
                    GameManager.GetShot(0.1f);
                }
                else
                {
                    float buffer = 20 - dist / 3;
                    buffer *= 0.1f;
                    GameManager.GetShot(buffer);
                }      

            }
            flash.enabled = false;
            // Clearing isShoting lets Behaviour schedule the next flash while the player is still
            // seen.
            isShoting = false;
        }
        else
        {
            ResetShot();
        }
        

    }
    /// <summary>
    /// Called by nearby enemies from CallBuddies. A normal enemy reacts only when idle: it sets
    /// Lost, stops all its coroutines and gallops to pos. A WillNotGoOut enemy skips those checks
    /// and heads to its first waypoint, so Waypoints must not be empty.
    /// </summary>
    public void StartAlarm(Vector3 pos)
    {
        if(!WillNotGoOut)
        {
            if (!See && !isSitting && !isRagdoll && !Lost)
            {
                Lost = true;
                StopAllCoroutines();
                anim.SetBool("Aim",false);
                StartCoroutine(AlarmGoTo(pos));
            }
        }else
        {
            StartCoroutine(AlarmGoTo(Waypoints[0].position));
        }
    }

    private void SaySomething()
    {
        // The integer overload of Random.Range excludes the upper bound and returns 0 or 1, so the
        // line plays about half the time.
        int r = Random.Range(0, 2);
        if(r == 0){
            Sounds.EnemySaying(audioSource,SoundsCtrl.EnemyCall.TakingShots);
        }
    }

    /// <summary>
    /// Runs 0.7 seconds after StartFlash; it fires the flash, sound and camera and leaves the
    /// capture to Shot one tenth of a second later.
    /// </summary>
    private void StartShot()
    {
        if (anim.GetBool("Aim"))
        {
            RedFlashSprite.GetComponentInParent<AudioSource>().Play();
            flash.enabled = true;
            RedFlashSprite.GetComponentInParent<LookAtIt>().enabled = true;
            PhotoCamera.enabled = true;
            Invoke("Shot", 0.1f);
        }
        else
        {
            ResetShot();
        }
    }
    /// <summary>
    /// Starts the red warning flash and schedules the real shot 0.7 seconds later; setting
    /// isShoting keeps Behaviour from scheduling a second cycle meanwhile.
    /// </summary>
    private void StartFlash()
    {
        if (anim.GetBool("Aim"))
        {
            StartCoroutine(RedFlash());
            Invoke("StartShot", 0.7f);
            oldPosition = Player.position;
            isShoting = true;
        }
        else
        {
            ResetShot();
        }
    }

    private IEnumerator RedFlash()
    {
        // Alpha and scale fall from 1 at 3 per second, so the warning fades in about a third of a
        // second; Clamp01 makes i land exactly on 0 and end the loop.
        float i = 1;

        while(i > 0)
        {
            RedFlashSprite.color = new Color(1,0,0,i);
            RedFlashSprite.transform.localScale = Vector3.one * i;
            i -= Time.deltaTime * 3;
            i = Mathf.Clamp01(i);
            yield return null;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(sittoggle)
        {
            sittoggle = false;
            // The toggle is cleared before acting, so it flips the state only once per tick of the
            // box.
            if(isSitting)
            {
                StandUp();
            }else
            {
                SitDown();
            }
            
        }
        if(See)
        {
            // Every enemy writes the shared Seen flag, so it stays true while any one of them sees
            // the player or is still searching after losing sight.
            GameManager.Seen = true;
            RotateTowardPlayer();
        }
        if(Lost)
        {
            GameManager.Seen = true;
        }
        Behaviour();
    }

    public void RagdollStart()
    {
        // Turns off hoof clip sounds while the body is physics-driven; RagdollEnd turns them back
        // on.
        ClopSound[] sounds = transform.GetComponentsInChildren<ClopSound>();
        foreach(ClopSound c in sounds)
        {
            c.enabled = false;
        }
        StopAllCoroutines();
        Face.ChangeFace(FaceCtrl.Expression.Dizzy);
        ResetShot();
        suspecting = false;
        See = false;
        Lost = false;
        GameManager.Seen = false;
        anim.SetBool("Aim", false);
        anim.SetBool("React", false);
        HoovesManager.AllStopSteppingAnim();
        agent.speed = WalkSpeed;
        // With the agent disabled, FixedUpdate stops pinning the body to it and isRagdoll also
        // stops the hover forces.
        agent.enabled = false;
        agent.stoppingDistance = 0;
        isRagdoll = true;

    }
    public void RagdollEnd()
    {
        ClopSound[] sounds = transform.GetComponentsInChildren<ClopSound>();
        foreach (ClopSound c in sounds)
        {
            c.enabled = true;
        }
        isRagdoll = false;
        // The detached agent is moved onto the body first; otherwise, once GoToPos re-enables it,
        // FixedUpdate would pull the body back to where the agent was left.
        agent.transform.position = transform.position;
        if (!isSitting)
        {
            StartCoroutine(GoToPos(transform.position));
        }
    }
    private void Behaviour()
    {
        if(See)
        {
            if(!isShoting)
            {
                isShoting = true;
                // With integer arguments Random.Range returns 2, 3 or 4, so a flash starts 2 to 4
                // seconds after the enemy begins to see the player or finishes a shot.
                float r = Random.Range(2, 5);
                Invoke("StartFlash", r);
            }
        }else
        {
            if(!isSitting && !isRagdoll && !suspecting && !follow)
            {
                // follow is set before the coroutine starts so later frames cannot start a second
                // patrol.
                follow = true;
                coroutineBuff = StartCoroutine(FollowWaypoints());
            }
        }
        if(isSitting)
        {
            if(interrogated)
            {
                Face.ChangeFace(FaceCtrl.Expression.CryBaby);
                RotateTowardPlayer();
            }else
            {
                // The fill drains only while the enemy is not being interrogated, so interrogation
                // holds it in place.
                if(indicator.fillAmount > 0)
                {
                    indicator.fillAmount -= Time.deltaTime / EatingTime;
                }else
                {
                    StandUp();
                }
                Face.ChangeFace(FaceCtrl.Expression.Satisfied);
            }
            
            
        }
    }
    /// <summary>
    /// Picks a random waypoint (it may be the current one) and walks until within 5 units or until
    /// a flag interrupts. Only on a normal arrival does it wait WaitingTime and clear follow; after
    /// an interruption follow stays true, so patrol resumes only once StartWaypoint or GoToPos
    /// clears it. An empty Waypoints array makes Waypoints[0] throw.
    /// </summary>
    private IEnumerator FollowWaypoints()
    {
        int r = Random.Range(0, Waypoints.Length);
        agent.enabled = true;
        agent.speed = WalkSpeed;
        rig.isKinematic = true;
        agent.SetDestination(Waypoints[r].position);
        float dist = Vector3.Distance(this.transform.position, Waypoints[r].position);
        while(dist > 5)
        {
            if(See || suspecting || isSitting || isRagdoll){
                break;
            }
            dist = Vector3.Distance(this.transform.position, Waypoints[r].position);
            yield return null;
        }
        if(!See && !suspecting && !isSitting && !isRagdoll)
        {
            yield return new WaitForSeconds(WaitingTime);
            follow = false;
        }
        
    }

    /// <summary>
    /// Gallops to pos until within 10 units or until 120 seconds pass. If interrupted, it hands the
    /// body back to physics. Otherwise it plays the check animation for 3 seconds and, if the
    /// player is still unseen, clears Lost and the shared Seen flag, schedules a patrol restart and
    /// runs GoToPos on the spot for a further look around and cleanup.
    /// </summary>
    private IEnumerator AlarmGoTo(Vector3 pos)
    {
        agent.enabled = true;
        agent.speed = GallopSpeed;
        agent.SetDestination(pos);
        float distance = Vector3.Distance(this.transform.position, pos);
        float timer = 120; //2 min
        while (distance > 10 && timer > 0)
        {
            if (See || isRagdoll || isSitting)
            {
                break;
            }
            distance = Vector3.Distance(this.transform.position, pos);
            timer -= Time.deltaTime;
            yield return null;
        }
        if (See || isRagdoll || isSitting)
        {
            anim.SetBool("Check",false);
            goingToHelp = false;
            suspecting = false;
            
            HoovesManager.AllStopSteppingAnim();
            agent.speed = WalkSpeed;
            agent.enabled = false;
            rig.isKinematic = false;
            agent.stoppingDistance = 0;
        }else if(!isRagdoll && !isSitting)
        {
            anim.SetBool("Check",true);
            float elapsedTime = 3;
            while (elapsedTime > 0)
            {
                if (See || isRagdoll || isSitting)
                {
                    break;
                }
                elapsedTime -= Time.deltaTime;
                yield return null;
            }
            anim.SetBool("Check",false);
            if (!See)
            {
                Face.ChangeFace(FaceCtrl.Expression.Calm);
                Invoke("StartWaypoint", 5);
                follow = false;
                GameManager.Seen = false;
                Lost = false;
                StartCoroutine(GoToPos(this.transform.position));
            }
        }
    
    }
    /// <summary>
    /// Walks to pos, looks around, then resets movement and flags. Both its waits break when the
    /// player is seen or the enemy sits or ragdolls. With checkForBuddy it then waits 5 seconds and
    /// stands up the first sitting enemy within 5 units; without it, it waits 3 seconds and says it
    /// lost the player. The closing lines always clear suspecting and goingToHelp and disable the
    /// agent.
    /// </summary>
    private IEnumerator GoToPos(Vector3 pos,float stopDistance = 0,bool checkForBuddy = false)
    {
        
        ResetShot();
        Face.ChangeFace(FaceCtrl.Expression.Sus);

        agent.enabled = true;
        agent.SetDestination(pos);
        agent.stoppingDistance = stopDistance;
        rig.isKinematic = true;
        float timer = 120; //2min
        // The stop distance is subtracted so the loop ends 2 units beyond the agent's stopping
        // distance; with stopDistance 6 from CallByBuddy it ends within 8 units of pos.
        float distance = Vector3.Distance(this.transform.position, pos) - stopDistance;
        while (distance > 2 && timer > 0)
        {
            if(See || isRagdoll || isSitting){
                break;
            }
            agent.speed = WalkSpeed;
            HoovesManager.AllStopSteppingAnim();
            // Speed is chosen again each frame from the remaining distance: 60 units gallops, 30
            // trots and 8 walks.
            if (distance > 10)
            {
                agent.speed = TrotSpeed;
                if(distance > 50)
                {
                    agent.speed = GallopSpeed;
                }
            }
            distance = Vector3.Distance(this.transform.position, pos) - stopDistance;
            timer -= Time.deltaTime;
            yield return null;
        }
        if(!checkForBuddy){
            anim.SetBool("Check",true);
            float elapsedTime = 3;
            while (elapsedTime > 0)
            {
                if (See  || isRagdoll || isSitting)
                {
                    break;
                }
                elapsedTime -= Time.deltaTime;
                yield return null;
            }
            // If the player was found during the look around, the indicator is switched off alarm
            // mode; otherwise it is told to remove itself.
            if(IndicatorBuff != null){
                if(See){
                    IndicatorBuff.GetComponent<DirectionIndicator>().Alarm(false);
                }else
                {
                     IndicatorBuff.GetComponent<DirectionIndicator>().ToDestroy();
                }
            }
            if(!See)
            {
                Face.ChangeFace(FaceCtrl.Expression.Calm);
                Invoke("StartWaypoint",5);
                Sounds.EnemySaying(audioSource,SoundsCtrl.EnemyCall.Lost);
            }
            
            
        }else{
            Sounds.EnemySaying(audioSource,SoundsCtrl.EnemyCall.TakeBuddysCandy);
            print("I help ya bud");
            float elapsedTime = 5;
            while (elapsedTime > 0)
            {
                if (See|| isRagdoll || isSitting)
                {
                    break;
                }
                elapsedTime -= Time.deltaTime;
                yield return null;
            }
            if(IndicatorBuff != null){
                if(See){
                    IndicatorBuff.GetComponent<DirectionIndicator>().Alarm(false);
                }else
                {
                     IndicatorBuff.GetComponent<DirectionIndicator>().ToDestroy();
                }
            }
            if(!See)
            {
                Collider[] buffColliders = Physics.OverlapSphere(transform.position, 5);
                foreach( Collider c in buffColliders)
                {
                    if(!c.gameObject.Equals(this.gameObject))
                    {
                        if(c.tag == "Enemy")
                        {
                            if(c.GetComponent<Enemy>().isSitting == true)
                            {
                                c.GetComponent<Enemy>().StandUp();
                                break;
                            }
                        }
                    }
                    
                }
            }
        }
        // follow is cleared only when the enemy is idle, so Behaviour starts a new patrol leg on
        // the next frame.
        if(!See && !isSitting && !isRagdoll)
        {
            follow = false;
        }
        
        anim.SetBool("Check",false);
        goingToHelp = false;
        suspecting = false;
        HoovesManager.AllStopSteppingAnim();
        agent.speed = WalkSpeed;
        agent.enabled = false;
        rig.isKinematic = false;
        agent.stoppingDistance = 0;
    }

    /// <summary>
    /// Triggered on first sight within minAlarmDistance. It reuses or creates this enemy's
    /// direction indicator in alarm mode and tells the player which mouth spotted them. StartRapid
    /// is scheduled only when no enemy had already set the shared Seen flag, so only the first
    /// spotter triggers it. CallBuddies follows at 2 seconds and StartAim at 2.5 seconds.
    /// </summary>
    private void ReactAndAttack()
    {
        if(IndicatorBuff == null){
            IndicatorBuff = Instantiate(Indicator,Indicator.transform.parent);
            IndicatorBuff.SetActive(true);
            IndicatorBuff.GetComponent<DirectionIndicator>().Target = this.transform;
            IndicatorBuff.GetComponent<DirectionIndicator>().Alarm(true);
        }else
        {
            IndicatorBuff.GetComponent<DirectionIndicator>().Alarm(true);
        }
        Sounds.EnemySaying(audioSource,SoundsCtrl.EnemyCall.FindPlayer);
        // The float overload of Random.Range gives a delay between 0.5 and 1.5 seconds before
        // StartRapid.
        float r = Random.Range(0.5f, 1.5f);
        
        Player.GetComponent<PlayerControl>().EnemySpot(transform.GetComponentInChildren<EnemyMouth>().transform);

        if (!GameManager.Seen) {
            Invoke("StartRapid", r);
        }
        
        anim.SetBool("React", true);
        Face.ChangeFace(FaceCtrl.Expression.Alarm);
        See = true;
        Invoke("CallBuddies", 2);
        Invoke("StartAim", 2.5f);
    }

    private void CallBuddies()
    {
        
        if(See && !isSitting && !isRagdoll)
        {
            // Every other collider tagged Enemy within 80 units is alarmed toward the player's
            // current position; each such collider must carry an Enemy component.
            Collider[] Buddies = Physics.OverlapSphere(transform.position, 80);
            foreach(Collider c in Buddies)
            {
                if(!c.gameObject.Equals(this.gameObject))
                {
                    if(c.tag == "Enemy")
                    {
                        c.GetComponent<Enemy>().StartAlarm(Player.position);
                    }
                }
            }
        }
        
    }
    private void StartRapid()
    {
        // Skips the call if the enemy was pacified or knocked over during the random delay.
        if(!isSitting && !isRagdoll)
        {
            Player.GetComponent<PlayerControl>().StartRapid();
        }
    }
    /// <summary>
    /// Holds a suspicious stare for time seconds, then investigates lastPos unless the player was
    /// seen or the enemy was disabled. When the player triggered it, the first other enemy within
    /// 10 units is also called to that spot. With checkBuddy it approaches to 3.5 units in
    /// buddy-helping mode.
    /// </summary>
    private IEnumerator SusStare(float time, Vector3 lastPos, bool player = false, bool checkBuddy = false)
    {
        
        anim.SetBool("SusStare", true);
        Sounds.EnemySaying(audioSource,SoundsCtrl.EnemyCall.SusPlayer);
        float elapsedTime = time;
        while (elapsedTime > 0)
        {
            if (See || isSitting || isRagdoll)
            {
                 break;
            }
            elapsedTime -= Time.deltaTime;
            yield return null;
        }
        anim.SetBool("SusStare", false);
        if(See && IndicatorBuff != null)
        {
            IndicatorBuff.GetComponent<DirectionIndicator>().Alarm(false);
        }else if(!isSitting && !isRagdoll)
        {
            if(player)
            {
                Collider[] colliders = Physics.OverlapSphere(transform.position, 10);
                foreach(Collider c in colliders)
                {
                    if(!c.gameObject.Equals(this.gameObject))
                    {
                        if(c.tag == "Enemy")
                        {
                            c.GetComponent<Enemy>().CallByBuddy(lastPos);
                            break;
                        }
                    }
                }
                coroutineBuff = StartCoroutine(GoToPos(lastPos));
            }else if(checkBuddy){
                
                coroutineBuff = StartCoroutine(GoToPos(lastPos,3.5f,true));
            }else
            {
                coroutineBuff = StartCoroutine(GoToPos(lastPos));
            }
        }
        // If the stare ended because of an interruption, no GoToPos runs to clear goingToHelp, so
        // it is cleared here.
        if(checkBuddy)
        {
            if(See || isSitting || isRagdoll || Lost)
            {
                goingToHelp = false;
            }
        }
    }
    /// <summary>
    /// Ignored when this enemy is already engaged. It stops the current patrol or investigation and
    /// approaches the position to within 6 units; GoToPos re-enables the agent.
    /// </summary>
    public void CallByBuddy(Vector3 pos)
    {
        if(!See && !Lost && !isSitting && !isRagdoll)
        {
            if(coroutineBuff != null)
            {
                StopCoroutine(coroutineBuff);
            }
            agent.enabled = false;
            agent.speed = WalkSpeed;
            StartCoroutine(GoToPos(pos,6));
        }
    }

    /// <summary>
    /// Called every physics step while sitting. Each enemy within 20 units is checked with a
    /// raycast of up to 50 units toward it; the first ray whose first hit is tagged Enemy makes
    /// that enemy's collider owner get BuddySitting, and only one enemy is told per step.
    /// </summary>
    private void IamSitting()
    {
        Collider[] colliders = Physics.OverlapSphere(transform.position, 20);
        foreach(Collider c in colliders)
        {
            if(c.tag == "Enemy")
            {
                int layerMask = LayerMask.GetMask("Default", "TransparentFX", "Player", "Water", "UI");
                Vector3 direction = c.transform.position - transform.position;
                RaycastHit hit;
                if(Physics.Raycast(transform.position, direction, out hit, 50, layerMask))
                {
                    if(hit.collider.tag == "Enemy")
                    {
                        c.GetComponent<Enemy>().BuddySitting(transform.position);
                        return;
                    }
                }
            }
        }
    }
    public void BuddySitting(Vector3 pos)
    {
        // goingToHelp turns the repeated per-step calls from IamSitting into one response until
        // the help trip ends.
        if(!isSitting && !See && !goingToHelp && !isRagdoll)
        {
            if(coroutineBuff != null)
            {
                StopCoroutine(coroutineBuff);
            }
            agent.enabled = false;
            agent.speed = WalkSpeed;
            Sounds.EnemySaying(audioSource,SoundsCtrl.EnemyCall.SawBuddy);
            StartCoroutine(SusStare(2,pos,false,true));
            goingToHelp = true;
        }
        
    }
    /// <summary>
    /// Compares the new sight state with See to act only on changes. On gaining sight within
    /// minAlarmDistance it attacks, or with box only steers the agent toward the player; farther
    /// away it starts a single suspicious stare and a new indicator. On losing sight it becomes
    /// Lost and gallops to where the player is now.
    /// </summary>
    public void Reaction(bool see,bool box = false)
    {
        if(!isSitting && !isRagdoll)
        {
            if (!See && see)
            {
                if (Vector3.Distance(Player.position, transform.position) <= minAlarmDistance)
                {
                    if (!box)
                    {
                        ReactAndAttack();
                    }
                    else
                    {
                        if (agent.enabled)
                        {
                            agent.SetDestination(Player.position);
                        }
                    }

                }
                else
                {
                    if (!suspecting)
                    {
                        if (coroutineBuff != null)
                        {
                            StopCoroutine(coroutineBuff);
                        }
                        agent.enabled = false;
                        agent.speed = WalkSpeed;
                        StartCoroutine(SusStare(2,Player.position, true));
                        IndicatorBuff = Instantiate(Indicator,Indicator.transform.parent);
                        IndicatorBuff.SetActive(true);
                        IndicatorBuff.GetComponent<DirectionIndicator>().Target = this.transform;
                        suspecting = true;
                        Face.ChangeFace(FaceCtrl.Expression.Sus);
                    }
                }

            }
            if (See && !see)
            {
                See = false;
                Lost = true;
                
                anim.SetBool("Aim", false);
                StartCoroutine(AlarmGoTo(Player.position));
            }
        }
        
        
              
    }

    /// <summary>
    /// Runs 2.5 seconds after ReactAndAttack; aiming starts only if the enemy is still upright, and
    /// MakeShot follows 1.5 seconds later.
    /// </summary>
    private void StartAim()
    {
        if(!isSitting && !isRagdoll)
        {
            Face.ChangeFace(FaceCtrl.Expression.Smug);
            anim.SetBool("Aim", true);
            Invoke("MakeShot", 1.5f);
        }else
        {
            anim.SetBool("React", false);
        }
        
    }
    private void MakeShot()
    {
        anim.SetBool("React", false);
        // If Behaviour has already started a flash cycle, no second one is started.
        if(!isShoting)
        {
            StartFlash();
        }
        
    }
    private void RotateTowardPlayer()
    {
        Vector3 direction = Player.position - transform.position;
        direction.Normalize();

        // Atan2(x, z) gives the yaw measured from +Z toward +X; a player straight along +X gives
        // 90 degrees.
        float r = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
        
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(Vector3.up * r), Time.deltaTime * YawSpeed);

    }
    
    /// <summary>
    /// Pacifies the enemy: all coroutines stop, it sits, and every detection and shot state is
    /// cleared. The sitting indicator is refilled to 1, so Behaviour stands it back up after
    /// EatingTime unless it is interrogated.
    /// </summary>
    public void Neutralize()
    {
        StopAllCoroutines();
        ClopSound[] sounds = transform.GetComponentsInChildren<ClopSound>();
        foreach(ClopSound c in sounds)
        {
            c.enabled = false;
        }
        Sounds.EnemyPacifier(audioSource, true);
        SitDown();
        ResetShot();
        suspecting = false;
        goingToHelp = false;
        GameManager.Seen = false;
        See = false;
        Lost = false;
        anim.SetBool("Aim", false);
        anim.SetBool("React", false);
        HoovesManager.AllStopSteppingAnim();
        agent.speed = WalkSpeed;
        agent.enabled = false;
        agent.stoppingDistance = 0;
        rig.isKinematic = false;
        Face.ChangeFace(FaceCtrl.Expression.Satisfied);
        if(IndicatorBuff != null){
            IndicatorBuff.GetComponent<DirectionIndicator>().ToDestroy();
        }
        indicator.enabled = true;
        indicator.fillAmount = 1;
    }
    private void SitDown()
    {
        GetComponent<Animator>().SetBool("Sitting", true);
        isSitting = true;
        HoovesManager.FollowAnimation = true;
        // While sitting, HoovesManager follows the animation and the ragdoll system is turned off;
        // StandUp reverses both.
        GetComponent<RagdollSystem>().Deactivate=true;
    }

    public void StandUp()
    {
        ClopSound[] sounds = transform.GetComponentsInChildren<ClopSound>();
        foreach(ClopSound c in sounds)
        {
            c.enabled = true;
        }
        indicator.enabled = false;
        // Setting follow keeps Behaviour from starting a patrol until RisingUp's GoToPos finishes
        // and clears it.
        follow = true;
        GetComponent<Animator>().SetBool("Sitting", false);
        transform.GetComponentInChildren<EnemyMouth>().CandyEnd();
        isSitting = false;
        HoovesManager.FollowAnimation = false;
        GetComponent<RagdollSystem>().Deactivate = false;
        Face.ChangeFace(FaceCtrl.Expression.Calm);
        StartCoroutine(RisingUp());
    }



    /// <summary>
    /// Each HearSomething schedules one reset 0.5 seconds later, so the first reset to run sees all
    /// noises counted so far and zeroes the count. Above 20, the enemy gallops toward the player's
    /// position rather than the noise, and hearing is muted for 10 seconds.
    /// </summary>
    private void HearingReset(){
        print(hearing);
        if(hearing > 20){
            alarm = true;
            StartCoroutine(AlarmGoTo(Player.position));
            Invoke("ResetAlarm",10);
        }
        hearing = 0;
    }

    private void ResetAlarm(){
        alarm = false;
    }

    public void HearSomething(Vector3 pos,bool player = false, bool onlyRotate = false, bool indoor = false)
    {
        if(!alarm){
            // A WillNotGoOut enemy reacts only to noises flagged as indoor.
            if(!WillNotGoOut || (WillNotGoOut && indoor)){
                if(!isSitting && !See && !isRagdoll)
                {
                    hearing++;
                    Invoke("HearingReset",0.5f);
                    if(coroutineBuff != null)
                    {
                        StopCoroutine(coroutineBuff);
                    }
                    agent.enabled = false;
                    Sounds.EnemySaying(audioSource,SoundsCtrl.EnemyCall.HuhForNoise);
                    Vector3 direction = pos - transform.position;
                    
                    StartCoroutine(RotateTo(direction.normalized));
                    // With onlyRotate the enemy just turns and resumes patrol 5 seconds later;
                    // otherwise it stares for 2 seconds and then investigates pos.
                    if (!onlyRotate)
                    {
                        coroutineBuff = StartCoroutine(SusStare(2, pos,player));
                    }
                    else
                    {
                        Invoke("StartWaypoint", 5);
                    }

                }
                
            }

        }
        
    }

    private void StartWaypoint()
    {
        // Clearing follow lets Behaviour start a new patrol leg, but only when nothing else has
        // the enemy busy.
        if(!isSitting && !See && !Lost && !suspecting)
        {
            follow = false;
        }
    }
    /// <summary>
    /// Turns toward the heading for 1.5 seconds, keeping the current pitch and roll. Because each
    /// frame lerps by deltaTime, roughly e^-1.5, about a fifth of the starting angle, is still left
    /// at the end.
    /// </summary>
    private IEnumerator RotateTo(Vector3 direction)
    {
        float elapsedTime = 1.5f;
        float r = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg; 
        Vector3 rot = transform.rotation.eulerAngles;
        rot.y = r;
        while (elapsedTime > 0)
        {
            elapsedTime -= Time.deltaTime;
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(rot), Time.deltaTime );

            yield return null;
        }
        
    }
    private IEnumerator RisingUp()
    {
        // Mass is set to 4 and falls by 1 per second to 2, taking about 2 seconds, before the
        // enemy starts moving again.
        rig.mass = 4;
        while (rig.mass > 2)
        {   
            rig.mass -= Time.deltaTime;
            yield return null;
        }
        rig.mass = 2;
        StartCoroutine(GoToPos(this.transform.position));
    }

    /// <summary>
    /// Coroutines such as another enemy's AlarmGoTo can clear the shared flag after Update, so it
    /// is set again at the end of the frame while this enemy still sees.
    /// </summary>
    private void LateUpdate() {
        if(See)
        {
            GameManager.Seen = true;
        }
    }
    private void FixedUpdate()
    {
        if (!isSitting && !isRagdoll)
        {
            Hover(0, BackRightOffset);
            Hover(1, BackLeftOffset);
            Hover(2, FrontLeftOffset);
            Hover(3, FrontRightOffset);
        }
        if (isSitting)
        {

            IamSitting();
            if (interrogated)
            {
                // While interrogated and sitting, the enemy is pulled forward once it is 4 or more
                // units from the player, with force 200 * (dist - 3); 5 units gives 400.
                float dist = Vector3.Distance(transform.position,Player.position);
                if (dist >= 4)
                {
                    if (dist > 4.05f)
                    {
                        Sounds.Pulling();
                    }
                    rig.AddRelativeForce(Vector3.forward * 200 * (dist - 3), ForceMode.Force);
                }
            }
        }
        // The body follows the detached agent: the position moves straight to it and the yaw eases
        // toward the agent's heading.
        if (agent.enabled)
        {
            rig.isKinematic = false;
            rig.MovePosition(agent.transform.position);
            float yaw = agent.transform.rotation.eulerAngles.y;
            Vector3 rot = transform.rotation.eulerAngles;
            rot.y = yaw;
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(rot), Time.deltaTime * YawSpeed); 
        }
    }
    /// <summary>
    /// Casts straight down from one corner on the listed layers and lifts that corner by UpForce
    /// divided by the ground distance, so lower corners are pushed harder. At 0.5 units the force
    /// is 85 * 2 = 170, halved when that hoof cannot reach the ground.
    /// </summary>
    private void Hover(int id, Vector3 vec)

    {
        Vector3 pos = transform.TransformPoint(vec);
        RaycastHit hit;
        int layerMask = LayerMask.GetMask("Default", "TransparentFX", "Player", "Water", "UI");
        if (Physics.Raycast(pos, Vector3.down, out hit, Mathf.Infinity, layerMask))
        {
            float proportionalHeight = Mathf.Abs(1 / Vector3.Distance(hit.point, pos));
            if (HoovesManager.Hooves[id].CanReachGround)
            {
                rig.AddForceAtPosition(Vector3.up * UpForce * proportionalHeight, pos, ForceMode.Force);
            }
            else
            {
                rig.AddForceAtPosition(Vector3.up * UpForce * proportionalHeight * 0.5f, pos, ForceMode.Force);
            }


        }
    }

    /// <summary>
    /// Any collision while aiming cancels the shot. A Candy hit also pushes the enemy toward the
    /// candy and strongly upward, then aims again half a second later.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if(anim.GetBool("Aim"))
        {
            ResetShot();
            if (collision.transform.tag == "Candy")
            {
                anim.SetBool("Aim",false);
                Vector3 direction = collision.transform.position - transform.position;
                direction.Normalize();
                rig.AddForce(direction + Vector3.up*6, ForceMode.Impulse);
                Invoke("StartAim",0.5f);
            }
        }
    }
}
