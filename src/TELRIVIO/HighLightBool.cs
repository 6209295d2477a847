/*
 * Keeps one node of a highlight tree. A node's name is its type text plus an optional id, and its
 * parent is the node whose name drops the last underscore-separated segment, fetched from
 * HighLightManager at construction. Turning a node on or off walks up through its ancestors, and a
 * node with any child on stays on. Linked HighLight objects mirror the node's state, including at
 * the moment they are registered.
 */
namespace TELRIVIO
{
	using UnityEngine;
	using System.Collections.Generic;
	using System.Linq;
	using System;

	/// <summary>
	/// 하이라이트 담당
	/// </summary>
    public class HighLightBool {

		public HighLightType type;

		public HighLightBool parent;
		public List<HighLightBool> childs;
		public List<HighLight> linkedGOs = new List<HighLight>();

		public bool isHighLightOn;

		public string name;
        /// <summary>
        /// The id is appended with no separator; for example, a type named Quest_Daily with no id
        /// yields the name Quest_Daily and the parent name Quest.
        /// </summary>
        public HighLightBool(HighLightType _type, bool _isHighLightOn, string id = null)
		{
            childs = new List<HighLightBool>();
			this.type = _type;
			this.isHighLightOn = _isHighLightOn;
			name = this.type.ToString ();

			if (id != null) {
				name += id;
			}

			//Parent
			string parentHighLightName = GetParentHighLightName();
			// The equality check keeps a node from registering itself as its own parent.
			if (parentHighLightName != name && parentHighLightName != null) {
				//계층 등록
				RegisterParent( highLightManager.GetBooleanData(parentHighLightName) );
				parent.RegisterChild(this);
			}

			//라이트 정리
			SetHighLightOn( _isHighLightOn );
		}

        #region Manager

        HighLightManager highLightManager
        {
            get
            {
                return HighLightManager.GetInstance;
            }
        }

        #endregion

        #region get

		public HighLightBool GetParent(){
			return parent;
		}

		public List<HighLightBool> GetChilds(){
			return childs;
		}

        #endregion

        #region parentChild

        void RegisterParent(HighLightBool _parents)
        {
			this.parent = _parents;
		}

        void RegisterChild(HighLightBool _child) {
			childs.Add(_child);
		}
		void DeregisterChild(HighLightBool _child){
			childs.Remove(_child);
		}

        #endregion

        #region HighLightName

        /// <summary>
        /// Example: A_B_C gives A_B, while a name without an underscore returns null and becomes a
        /// root.
        /// </summary>
        string GetParentHighLightName()
        {
			string[] tokens = name.ToString ().Split ('_');
			if (tokens.Length == 1)
				return null;
			return string.Join ("_", tokens, 0, tokens.Length-1);
		}

        #endregion

        #region HighLight

        /// <summary>
        /// A child that is on overrides on=false, so the node stays on, re-sends true upward and
        /// sets its linked objects on.
        /// </summary>
        public void SetHighLightOn(bool on)
        {
			if (childs.Count != 0) {
				// Look for Active Child
				for (int i = 0; i < childs.Count; i++) {
					if (childs [i].isHighLightOn == true) {
						//Active Child -> Parent Active
						this.isHighLightOn= true;
						SetParentsHighLightOn (true);
						//자신을 활성화
						if (linkedGOs.Count != 0)
							linkedGOs.ForEach(go=>go.SetHighLightOn(true));
						return;
					}
				}
				//자식들이 모두 Off임
				this.isHighLightOn = on;
				SetParentsHighLightOn (on);
			} else {
				this.isHighLightOn = on;
				SetParentsHighLightOn (on);
			}

			//자신을 활성화
			if (linkedGOs.Count != 0)
                linkedGOs.ForEach(go => go.SetHighLightOn(on));
		}

		public void SetParentsHighLightOn(bool on){
            if (parent != null) {
                this.parent.SetHighLightOn(on);
            }
		}

		//RegisterManager
		public void RegisterHighLightObject(HighLight go){
			linkedGOs.Add (go);
			// Syncs the new object with the node's current state right away.
			go.SetHighLightOn (isHighLightOn);
		}

		public void DeregisterHighLightObject(HighLight go)
        {
			linkedGOs.Remove (go);
		}

		static System.Action<HighLight> aos;

        #endregion
        
	}
}
