/*
 * Drives a bot through its PlayerControl: a NavMeshAgent plans paths between scene way points
 * while animator root motion supplies the agent's velocity, and the bot fires in bursts at enemies
 * it can see. Each Update ticks a small state machine. While calm, the bot re-picks the nearest
 * living enemy and checks line of sight every ReactionSpeed seconds. A sighting, or an enemy hit
 * via OnBulletHit, raises alert for Memory × ReactionSpeed seconds of chasing or falling back,
 * scattered aiming and shooting; otherwise the bot patrols. Every 30 seconds a fresh random
 * temperament sets the camper and aggressive flags, the point set and dwell times.
 */
using System;
using System.Linq;
using UnityEngine;
using Random = System.Random;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

[RequireComponent(typeof(UnityEngine.NavMeshAgent))]
[RequireComponent(typeof(PlayerControl))]
public class PlayerAI : MonoBehaviour {//Искусственный интеллект

    public enum Difficulty { easy = 0, normal, hard, expert };//Сложность

    public Difficulty difficult;//Текущая сложность

	/// <summary>
	/// View-cone threshold on dot(forward, direction to target); 0.3, set by every difficulty,
	/// means a half-angle of about 72.5 degrees.
	/// </summary>
	private float MainDiaposone = 0.6f;

	/// <summary>
	/// Alert lasts Memory × ReactionSpeed seconds, not Memory seconds: easy gives 10 × 0.3 = 3 s,
	/// expert 15 × 0.2 = 3 s.
	/// </summary>
	private int Memory = 10; //На сколько секунд помнить увиденного врага

	private float AverageTimeOnPoint = 5;//Среднее время, которое ии находится на одной точке перед следующей.

	private float AvarageCountFire = 5;//Среднее количество выстрелов, произведённое ИИ, за раз.

    public float AvarageBreakBetwenFire = 2;//Среднее время передышки ИИ после стрельбы.

	private float ReactionSpeed = 1.5f;//Скорость реакции ИИ.

	private float Scatter = 1f; //Расброс, задавайте изменение только по игре на консоль или компьютер

	private float Speed_for_Accuracy = 1;//Скорость смены разброса

	/// <summary>
	/// Arrival radius: within this many units of the agent's destination, the point counts as
	/// reached.
	/// </summary>
	private float distance = 2f;

    private GameObject[] players;

	public GameObject[] walk_to;//Точки, в которые агент будет идти.

	public GameObject[] aim_on;//Точки, в которые ИИ будет смотреть.

	/// <summary>
	/// Previous, current and next look targets around the way point, filled by NewPoint and cycled
	/// by Patrol.
	/// </summary>
	private GameObject[] aim_on_ForPatrol;//Точки для патрулирования независимо от point

	private int aim_on_ForPatrol_Index;

	private int indexPoints;//Номер случайной точки в которую будет направлен агент

	private GameObject Way_points;//Точки для агента, они выбираются случайно, следующая точка не запоминается более 5 раз.

	private ScriptForPoints points;

	private PlayerControl ctrl; //Кэшируемый PlayerControl

	private UnityEngine.NavMeshAgent agent; //Кэшируемый NavMeshAgent

	private Animator anim;//Кэшируемый аниматор

	public GameObject Player;//Цель ИИ

	public GameObject PlayerSpine;//Позвоночник игрока.

	public LayerMask RC_Mask;//Layer для Raycast

	public bool Is_Camper;//Нужно ли, чтобы ИИ кемперил (Отсиживался в засаде подолгу)

	public bool Is_Agresive;//Ии агрессивен? (Будет ли он сам искать игрока?)

	private PlayerLogics plog;

	private float TimeToChangeTemper;//Текущее время смены темпераментов ИИ

	private float CurrentTimeOnPoint;//Текущее время затрачиваемое агентом на длительность пребывания в точке.

	private float CurrentTimeChangeTarget;

	private float CurrentAvarageCountFire;//Текущее количество выстрелов за один раз.

	private float CurrentAvarageBreakBetwenFire;//Текущее времяпередышки ИИ.

	private bool IsShootActive; //Стреляет ли ИИ в данный момент?

	private bool alert;//Находится ли ИИ в состоянии активном? Если да, то он будет стрелять по увиденной им цели и не будет куда-то идти

	/// <summary>
	/// 0 while dwelling at a point and 1 while walking; scales movement in Patrol.
	/// </summary>
	private float norm_speed;

	private Transform LastVisiblePoint;

	private Transform CheckLastVisiblePoint;

	void Start()
	{
		// Order matters: difficulty values are copied into the Current* timers below, the
		// temperament decides which point set ChoisePoints loads, and plog, agent and
		// aim_on_ForPatrol must exist before ChoiseEnemy and NewPoint use them.
		DifficultyParameters();
		Way_points = GameObject.FindGameObjectWithTag("Way points");
		points = Way_points.GetComponent<ScriptForPoints>();
		ChoiseTemper();
		ChoisePoints();
		norm_speed = 1f;
		ctrl = GetComponent<PlayerControl>();
		agent = GetComponent<UnityEngine.NavMeshAgent>();
		anim = GetComponent<Animator>();
		plog = GetComponent<PlayerLogics>();
		Curent_timeForReactionSpeed = 0;
		CurrentTimeOnPoint = 0;
		CurrentTimeChangeTarget = ReactionSpeed * 2;
		CurrentAvarageBreakBetwenFire = AvarageBreakBetwenFire;
		CurrentAvarageCountFire = AvarageCountFire;
		Curent_Speed_for_Accuracy = Speed_for_Accuracy;
		// Random is System.Random through the alias, and Next excludes its upper bound, so the
		// start index runs from 0 to walk_to.Length - 1.
		Random rand = new Random();
		indexPoints = rand.Next(0, walk_to.Length);
		aim_on_ForPatrol = new GameObject[3];
		aim_on_ForPatrol_Index = 1;
		ChoiseEnemy();
		NewPoint();
	}

	void Update()
    {
		if (TimeToChangeTemper >= 30)//СМЕНА ТЕМПЕРАМЕНТА
		{
			ChoiseTemper();//Выбираем темперамент: Может ли он сам искать или нет, и нужно ли ему кемперить
			ChoisePoints();
			TimeToChangeTemper = 0f;
		}
		else TimeToChangeTemper += Time.deltaTime;//Иначе - прибавляем дельту

		if (!alert)//На всякий случай, проверка, не находится ли ии в состоянии тревоги
		{
			if (Curent_timeForReactionSpeed <= 0)//Если пришло время реагирования, то реагируем
			{
				ChoiseEnemy();
				alert = CheckVisibility();//Ищем цель
				if (alert) Curent_timeForReactionSpeed = Memory * ReactionSpeed;//Если цель есть, то мы считаем до окончания "памяти"
				else Curent_timeForReactionSpeed = ReactionSpeed;//Если целей нет, то мы считаем до начала реагирования
            }
			else Curent_timeForReactionSpeed -= Time.deltaTime;
        }
		else if (Curent_timeForReactionSpeed > 0) Curent_timeForReactionSpeed -= Time.deltaTime;//Память о цели ещё не истекла
		else alert = false;//Память истекла: цель выбирается заново
		if (alert) I_have_Target_Can_Destroy();//Если всё-таки ИИ был обнаружен, то входим в состояние тревоги
		else Patrol();

		if (IsShootActive)//Если был обнаружен игрок, стреляем
		{
			// The counter drops 10 per second while CmdShoot is called every frame, so a burst of
			// N lasts about N / 10 seconds; an empty magazine triggers CmdReload mid-burst.
			if (CurrentAvarageCountFire > 0)
			{
				ctrl.CallCmdShoot();
                CurrentAvarageCountFire -= 10 * Time.deltaTime;//10 выстрелов в секунду
                if (ctrl.wpn[ctrl.cur_wpn].GetCurAmmo() == 0) ctrl.CallCmdReload();
			}
			else IsShootActive = false;
		}
    }

	/// <summary>
	/// The animator's per-frame displacement divided by frame time becomes the agent's velocity,
	/// and its rotation delta turns the body.
	/// </summary>
	private void OnAnimatorMove()
	{
		agent.velocity = anim.deltaPosition/Time.deltaTime;
		transform.rotation = transform.rotation * anim.deltaRotation;
	}

	private void Patrol()//ФУНКЦИЯ ДЛЯ ПАТУЛИРОВАНИЯ
	{
		if (CurrentTimeOnPoint <= 0)
		{
			float dist = Vector3.Distance(agent.destination, transform.position);
			if (dist <= distance)
			{
				// On arrival the bot faces the reached point's aim target, stops walking and picks
				// the next destination.
				ctrl.aim = aim_on_ForPatrol[1].transform.position;
                norm_speed = 0;
				NewPoint();

				Random rand = new Random();
				// The first condition is just Is_Camper and the second needs !Is_Camper, so one
				// branch runs. With AverageTimeOnPoint 5, rand.Next(2, 7) gives 2..6: campers
				// dwell 4..12 s, aggressive non-campers 1..3 s after integer halving, and the rest
				// 2..6 s.
				if (Is_Camper || (Is_Camper && Is_Agresive))
				{
					CurrentTimeOnPoint = rand.Next((int)(AverageTimeOnPoint - AverageTimeOnPoint / 2),(int)(AverageTimeOnPoint + AverageTimeOnPoint / 2)) * 2;
				}
				if (Is_Agresive && !Is_Camper) //Враг агрессивен, но не слишком сильно любит кемперить
				{
					CurrentTimeOnPoint = rand.Next((int)(AverageTimeOnPoint - AverageTimeOnPoint / 2), (int)(AverageTimeOnPoint + AverageTimeOnPoint / 2)) / 2;
				}
				if (!Is_Camper && !Is_Agresive)
				{
					CurrentTimeOnPoint = rand.Next((int)(AverageTimeOnPoint - AverageTimeOnPoint / 2), (int)(AverageTimeOnPoint + AverageTimeOnPoint / 2));
				}
			}
			else
			{
                norm_speed = 1;
                // Walking or dwelling, the look target steps through the three patrol aim points
                // every 2 × ReactionSpeed seconds.
                if (CurrentTimeChangeTarget <= 0)
				{
					aim_on_ForPatrol_Index++;
					if (aim_on_ForPatrol_Index >= aim_on_ForPatrol.Length) aim_on_ForPatrol_Index = 0;
					ctrl.aim = aim_on_ForPatrol[aim_on_ForPatrol_Index].transform.position;
					CurrentTimeChangeTarget = 2 * ReactionSpeed;
				}
				else CurrentTimeChangeTarget -= Time.deltaTime;
			}
		}
		else
		{
			CurrentTimeOnPoint -= Time.deltaTime;
			if (CurrentTimeChangeTarget <= 0)
			{
				aim_on_ForPatrol_Index++;
				if (aim_on_ForPatrol_Index >= aim_on_ForPatrol.Length) aim_on_ForPatrol_Index = 0;
				ctrl.aim = aim_on_ForPatrol[aim_on_ForPatrol_Index].transform.position;
				CurrentTimeChangeTarget = 2 * ReactionSpeed;
			}
			else CurrentTimeChangeTarget -= Time.deltaTime;
		}

		// Desired speed as a fraction of the agent's maximum, zeroed while dwelling, is split into
		// forward and sideways input by the cosine and sine of the signed angle from facing to
		// desired velocity.
		float speed = norm_speed * agent.desiredVelocity.magnitude / agent.speed;
		float angle = PlayerControl.AngleSigned(transform.forward, agent.desiredVelocity, Vector3.up);
		ctrl.SetMovement(speed * Mathf.Cos(angle), speed * Mathf.Sin(angle), false);
	}

	private void NewPoint()//ФУНКЦИЯ ДЛЯ СМЕНЫ НОВОЙ ТОЧКИ
	{
        // Candidates are the eight neighbours at offsets -4..-1 and +1..+4, wrapped once. Example:
        // 10 points at index 1 gives 7, 8, 9, 0, 2, 3, 4, 5. One wrap keeps them in range only
        // when walk_to has at least 4 points.
        int[] Bad_point = new int[8];
		Bad_point[0] = indexPoints - 4;
		if (Bad_point[0] < 0) Bad_point[0] += walk_to.Length;
		Bad_point[1] = indexPoints - 3;
		if (Bad_point[1] < 0) Bad_point[1] += walk_to.Length;
		Bad_point[2] = indexPoints - 2;
		if (Bad_point[2] < 0) Bad_point[2] += walk_to.Length;
		Bad_point[3] = indexPoints - 1;
		if (Bad_point[3] < 0) Bad_point[3] += walk_to.Length;
        Bad_point[4] = indexPoints + 1;
		if (Bad_point[4] >= walk_to.Length) Bad_point[4] -= walk_to.Length;
		Bad_point[5] = indexPoints + 2;
		if (Bad_point[5] >= walk_to.Length) Bad_point[5] -= walk_to.Length;
		Bad_point[6] = indexPoints + 3;
		if (Bad_point[6] >= walk_to.Length) Bad_point[6] -= walk_to.Length;
		Bad_point[7] = indexPoints + 4;
		if (Bad_point[7] >= walk_to.Length) Bad_point[7] -= walk_to.Length;
		Random rand = new Random();
		indexPoints = rand.Next(0, 8);
		indexPoints = Bad_point[indexPoints];//Следующий номер точки
		agent.destination = walk_to[indexPoints].transform.position;//Агент идёт в случайную точку

		// Loads aim points for the previous, new and next index. Example: 10 points with new index
		// 0 loads aim_on[9], aim_on[0] and aim_on[1]. aim_on must be at least as long as walk_to.
		aim_on_ForPatrol_Index = indexPoints - 1;
		if (aim_on_ForPatrol_Index < 0) aim_on_ForPatrol_Index = walk_to.Length - 1;
		aim_on_ForPatrol[0] = aim_on[aim_on_ForPatrol_Index];
		aim_on_ForPatrol[1] = aim_on[indexPoints];
		aim_on_ForPatrol_Index = indexPoints + 1;
		if (aim_on_ForPatrol_Index == walk_to.Length) aim_on_ForPatrol_Index = 0;
		aim_on_ForPatrol[2] = aim_on[aim_on_ForPatrol_Index];
	}

	private bool CheckVisibility()//ФУНКЦИЯ ДЛЯ Проверки на видимость цели
	{
		if (PlayerSpine != null)
        {
            RaycastHit hit;
            // Cast from 0.15 units behind the muzzle toward the target's spine.
            Ray ray = new Ray(ctrl.wpn[ctrl.cur_wpn].Hole.position - ctrl.wpn[ctrl.cur_wpn].Hole.forward * 0.15f, PlayerSpine.transform.position - (ctrl.wpn[ctrl.cur_wpn].Hole.position - ctrl.wpn[ctrl.cur_wpn].Hole.forward * 0.15f));
            Vector3 local = (PlayerSpine.transform.position - transform.position).normalized;
            float dotProduct = Vector3.Dot(transform.forward, local);
            // Visible only if the target is inside the view cone and the first RC_Mask hit has a
            // root tagged Player; any other hit, or none, returns false.
            if (dotProduct > MainDiaposone && Physics.Raycast(ray, out hit, float.PositiveInfinity, RC_Mask))
            {
                if (hit.transform.root.tag == "Player") return true;
                else return false;
            }
        }return false;
	}

	private void I_have_Target_Can_Destroy()//ФУНКЦИЯ ДЛЯ АКТИВНОГО СОСТОЯНИЯ ИИ ПРИ ОБНАРУЖЕНИИ ЦЕЛИ
	{
		if (PlayerSpine != null)
		{
			if (!Is_Agresive)//Если ИИ НЕ СКЛОНЕН к агрессивности, то он идёт в заранее выбранную точку
			{
				// Non-aggressive bots fall back to the nearest walk_to point; the strict
				// comparison keeps the lowest index on ties, and indexPoints moves there so patrol
				// resumes from it.
				float distance = Vector3.Distance(transform.position, walk_to[0].transform.position);
				int ID = 0;
				for (int i = 0; i < walk_to.Length; i++)
				{
					if (distance > Vector3.Distance(transform.position, walk_to[i].transform.position))
					{
						distance = Vector3.Distance(transform.position, walk_to[i].transform.position);
						ID = i;
					}
				}
				indexPoints = ID;
				agent.destination = walk_to[indexPoints].transform.position;
			}
			else if (PlayerSpine != null) agent.destination = PlayerSpine.transform.position;//ЕСЛИ ИИ СКЛОНЕН к агрессивности, то он идёт к игроку		
			// Spread scales with ln(d / 10): 0 at 10 units, about 0.69 at 20, and negative below
			// 10. Example: easy Scatter 0.3 at 20 units offsets world x and y within about ±0.21;
			// z is never offset.
			float distance_vec = Vector3.Distance(transform.position, PlayerSpine.transform.position);
			distance_vec = (float)System.Math.Log(distance_vec / 10);//10 - Максимальное расстояние на котором ИИ ещё может стрелять
			if (Curent_Speed_for_Accuracy <= 0)
			{
				ctrl.aim = PlayerSpine.transform.position + new Vector3(UnityEngine.Random.Range(-Scatter * distance_vec, Scatter * distance_vec),
					UnityEngine.Random.Range(-Scatter * distance_vec, Scatter * distance_vec), 0);//Расчёт
				Curent_Speed_for_Accuracy = Speed_for_Accuracy;
			}
			else Curent_Speed_for_Accuracy -= Time.deltaTime;
			Shoot();
		}
		else alert = false;
	}

	private float Curent_timeForReactionSpeed;

	private float Curent_Speed_for_Accuracy;

	/// <summary>
	/// Only a hit from another team retargets: the shooter becomes the target and alert starts with
	/// the full memory timer, even if the shooter is outside the view cone.
	/// </summary>
	private void OnBulletHit(uint from)
	{
		Debug.Log("OnBulletHit");
		GameObject by = PlayerControl.FindById(from);
		PlayerLogics pl = by.GetComponent<PlayerLogics>();
		if (pl.team != plog.team)
		{
			Player = by;
			PlayerSpine = by.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Spine).gameObject;
			ctrl.aim = PlayerSpine.transform.position;
			alert = true;
			Curent_timeForReactionSpeed = Memory * ReactionSpeed;
		}
	}

	private void Shoot()//ФУНКЦИЯ ДЛЯ ЭМУЛИРОВАНИЯ ТОГО, ЧТО ИИ ЕСТЬ ЧЕЛОВЕЧЕСКАЯ ПЕРЕДЫШКА МЕЖДУ ВЫСТРЕЛАМИ
	{
		// When the break expires, a burst size is drawn and a straight muzzle raycast decides
		// whether to fire; the next break is drawn either way.
		if (CurrentAvarageBreakBetwenFire <= 0)
		{
			Random rand = new Random();
			// Example for easy: (int)5 / 2 = 2 and Convert.ToInt32(7.5) = 8, so 2..7 shots; expert
			// draws 7..21.
			CurrentAvarageCountFire = rand.Next((int)AvarageCountFire / 2, Convert.ToInt32(AvarageCountFire * 1.5));//Расчёт количества выстрелов
			RaycastHit hit;
			Ray ray = new Ray(ctrl.wpn[ctrl.cur_wpn].Hole.position, ctrl.wpn[ctrl.cur_wpn].Hole.forward);
			// A hit on something not tagged Player leaves the state unchanged; no hit at all ends
			// both alert and firing.
			if (Physics.Raycast(ray, out hit, float.PositiveInfinity, RC_Mask))
			{
				if (hit.transform.root.tag == "Player") IsShootActive = true;
			}
			else alert = IsShootActive = false;
			// Example for easy: Next(1, 3) gives 1 or 2 s. For expert, (int)0.5 / 2 = 0 and
			// Convert.ToInt32(0.75) = 1, so Next(0, 1) is always 0 and the bot rechecks next
			// frame.
			CurrentAvarageBreakBetwenFire = rand.Next((int)AvarageBreakBetwenFire / 2, Convert.ToInt32(AvarageBreakBetwenFire * 1.5));//Расчёт времени произведения выстрелов
		}
		else CurrentAvarageBreakBetwenFire -= Time.deltaTime;
	}

	void ChoiseTemper()//ФУНКЦИЯ ДЛЯ ВЫБОРА ТЕМПЕРАМЕНТА
    {
        int TemprMode;
        Random rnddy = new Random();
        // Next(0, 4) yields 0..3, one equally likely case per flag combination.
        TemprMode = rnddy.Next(0, 4);
        switch (TemprMode)
        {
            case (0): Is_Camper = Is_Agresive = false; break;
            case (1): Is_Camper = true; Is_Agresive = false; break;
            case (2): Is_Camper = false; Is_Agresive = true; break;
            case (3): Is_Camper = Is_Agresive = true; break;
        }
    }

	void ChoisePoints()
	{
		// walk_to and aim_on are swapped as a pair so their indices stay matched.
		if (!Is_Camper)//Если ИИ не нужно кемперить, то выбираются обычные точки
		{
			walk_to = points.PointsDestination;
			aim_on = points.PointsTargeting;
		}
		else//Иначе кемперные
		{
			walk_to = points.PointsDestination_For_Camper;
			aim_on = points.PointsTargeting_For_Camper;
		}
	}

	/// <summary>
	/// Runs only from Start, so changing difficult later has no effect.
	/// </summary>
	private void DifficultyParameters()
	{
		switch (difficult)//Выбор сложности
		{
			case Difficulty.easy:
				Memory = 10;
				AvarageCountFire = 5;//Количество выстрелов за один раз
				AvarageBreakBetwenFire = 2.2f;//Время передышки после стрельбы
				ReactionSpeed = 0.3f;//Скорость реакции
				Scatter = 0.3f;//Пределы расброса
				Speed_for_Accuracy = 0.1f;//Скорость изменения точки прицела внутри радиуса расброса
				MainDiaposone = 0.3f;//Диапазон обнаружения цели
				break;
			case Difficulty.normal:
				Memory = 10;
				AvarageCountFire = 7;//Количество выстрелов за один раз
				AvarageBreakBetwenFire = 1.8f;//Время передышки после стрельбы
				ReactionSpeed = 0.3f;//Скорость реакции
				Scatter = 0.3f;//Пределы расброса
				Speed_for_Accuracy = 0.1f;//Скорость изменения точки прицела внутри радиуса расброса
				MainDiaposone = 0.3f;//Диапазон обнаружения цели
				break;
			case Difficulty.hard:
				Memory = 10;
				AvarageCountFire = 10;//Количество выстрелов за один раз
				AvarageBreakBetwenFire = 1.5f;//Время передышки после стрельбы
				ReactionSpeed = 0.3f;//Скорость реакции
				Scatter = 0.1f;//Пределы расброса
				Speed_for_Accuracy = 0.1f;//Скорость изменения точки прицела внутри радиуса расброса
				MainDiaposone = 0.3f;//Диапазон обнаружения цели
				break;
			case Difficulty.expert:
				Memory = 15;
				AvarageCountFire = 15;//Количество выстрелов за один раз
				AvarageBreakBetwenFire = 0.5f;//Время передышки после стрельбы
				ReactionSpeed = 0.2f;//Скорость реакции
				Scatter = 0.03f;//Пределы расброса
				Speed_for_Accuracy = 0.05f;//Скорость изменения точки прицела внутри радиуса расброса
				MainDiaposone = 0.3f;//Диапазон обнаружения цели
				break;
		}
	}

	void ChoiseEnemy()
	{
		// Picks the nearest enemy-team player with hp above 0 within 600 units; with <=, a later
		// player at equal distance wins. Target and spine are cleared first, so finding nobody
		// leaves PlayerSpine null, which CheckVisibility and the alert state treat as no target.
		players = GameObject.FindGameObjectsWithTag("Player");
		if (players != null)
        {
			PlayerSpine = null;
			Player = null;
            float distance = 600;
            for (int i = 0; i < players.Length; i++)
            {
				PlayerLogics _plog = players[i].GetComponent<PlayerLogics>();
				if (_plog != null)
				{
					if (_plog.team != plog.team && players[i].GetComponent<PlayerControl>().hp.value > 0)
					{
						float temp = Vector3.Distance(players[i].transform.position, transform.position);
						if (temp <= distance)
						{ 
							Player = players[i];
							distance = temp; 
						}
					}
				}
            }
			if (Player != null) PlayerSpine = Player.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Spine).gameObject;
		}
    }
}
