/*
 * Chooses where battle data comes from and how a battle is torn down. The factory maps a loader
 * type to one of two BaseBattleDataLoader implementations. One loads data through BattlePool in a
 * coroutine; the other reads the BattleData list on BattleManager and calls back at once. Both
 * release character visuals and pooled objects at battle end, and the file-based one also hides
 * both teams and reopens the simulator UI.
 */
using UnityEngine;
using TELRIVIO;
using System.Linq;

/// <summary>
/// 데이터 형식에 따른 팩토리
/// </summary>
public class BattleDataLoaderFactory {
  public enum LoaderType {
    /// <summary>
    /// Normal Data from Server
    /// </summary>
    fromOutGame,

    /// <summary>
    /// Simulate mode where datas are loading from file
    /// </summary>
    fromDataFile
  }
  /// <summary>
  /// 생성함수
  /// </summary>
  public static BaseBattleDataLoader Create(LoaderType lt) {
    switch (lt) {
    case LoaderType.fromOutGame:
      return new BattleDataLoaderFromOutGame();
    case LoaderType.fromDataFile:
      return new BattleDataLoaderFromDataFile();
    default:
      Debug.LogError("Invalid loadType");
      // An unknown type logs an error and returns null, so the caller gets no loader.
      return null;
    }
  }
}

/// <summary>
/// 데이터를 만드는 인터페이스
/// </summary>
public abstract class BaseBattleDataLoader {
  public delegate void LoadBattleDataCallback(int id);
  public abstract void LoadData(MonoBehaviour mb, int id, LoadBattleDataCallback callback);
  public abstract BattleData GetData(int id);
  public abstract void OnEndBattle(BattleManager mgr);
}

/// <summary>
/// Normal Case - Assets are downloaded from server
/// </summary>
public class BattleDataLoaderFromOutGame : BaseBattleDataLoader {
  public override void LoadData(MonoBehaviour mb, int id, LoadBattleDataCallback callback) {
    // Runs the pool's loading coroutine on the given behaviour and passes the callback to it.
    mb.StartCoroutine(MonoSingleton<BattlePool>.GetInstance.LoadBattleData(id, callback));
  }

  public override BattleData GetData(int id) {
    return MonoSingleton<BattlePool>.GetInstance.GetBattleData(id);
  }

  public override void OnEndBattle(BattleManager mgr) {
    // Clean up memory
    mgr.ReleaseResources();
    MonoSingleton<BattlePool>.GetInstance.ClearBattleBullet();
    MonoSingleton<RenderOrderManager>.GetInstance.ReleaseAll();
    MonoSingleton<BattlePool>.GetInstance.CleanUp();

    MonoSingletonBreakable<BattleBackground>.GetInstance.BackgroundOn(false);
  }
}

/// <summary>
/// Simulate Case - Battle Datas are straightly loaded from file
/// </summary>
public class BattleDataLoaderFromDataFile : BaseBattleDataLoader {
  /// <summary>
  /// Needs the BattleManager singleton to exist. It loads every entry whose Info is still null, so
  /// that GetData can match on Info.Id.
  /// </summary>
  public BattleDataLoaderFromDataFile() {
    for (int i = 0; i < MonoSingletonBreakable<BattleManager>.GetInstance.Datas.Count; i++) {
      if (MonoSingletonBreakable<BattleManager>.GetInstance.Datas[i].Info == null) {
        MonoSingletonBreakable<BattleManager>.GetInstance.Datas[i].Load();
      }
    }
  }

  public override void LoadData(MonoBehaviour mb, int id, LoadBattleDataCallback callback) {
    // The data is already in memory, so the callback runs synchronously before LoadData returns.
    callback(id);
  }

  public override BattleData GetData(int id) {
    BattleData data = MonoSingletonBreakable<BattleManager>.GetInstance.Datas.Find((d) => {
      return d.Info.Id == id;
    }
    );
    // A missing id is logged, and null is returned to the caller.
    if (data == null) {
      Debug.LogErrorFormat("{0} isnt' in database", id);
    }
    return data;
  }

  public override void OnEndBattle(BattleManager mgr) {
    // Clean up memory
    mgr.ReleaseResources();
    MonoSingleton<BattlePool>.GetInstance.ClearBattleBullet();
    // Unlike the server path, this one hides both team objects and reopens the simulator UI at the
    // end.
    mgr.PlayerTeam.gameObject.SetActive(false);
    mgr.EnemyTeam.gameObject.SetActive(false);
    MonoSingleton<RenderOrderManager>.GetInstance.ReleaseAll();
    MonoSingleton<BattlePool>.GetInstance.CleanUp();

    MonoSingletonBreakable<BattleBackground>.GetInstance.BackgroundOn(false);
    MonoSingleton<BattleSimulator>.GetInstance.ReOpenUI();
  }
}
