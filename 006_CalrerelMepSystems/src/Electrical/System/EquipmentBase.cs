/*
 * Base for equipment that belongs to a Project and records where its data came from as
 * SourceInformationBase entries tagged Excel or Revit. Changes to the reconcile warnings raise a
 * notification for HasReconcileWarnings, and setting Owner points every source entry back at this
 * equipment.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Specialized;

namespace Calrerel.MepSystems.Electrical.System
{
	public abstract class EquipmentBase : INotifyPropertyChanged
	{
		#region Constructors

		public EquipmentBase( ) : this( null ) { }

		public EquipmentBase( Project owner )
		{
			Owner = owner;
			SourceInformation = new List<SourceInformationBase>( );
			this.ReconcileWarnings = new ObservableCollection<string>( );
			// HasReconcileWarnings is computed and has no setter, so this subscription is what
			// refreshes bindings when a warning is added, removed or cleared.
			this.ReconcileWarnings.CollectionChanged += ReconcileWarnings_CollectionChanged;
		}
		private void ReconcileWarnings_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
		{
			this.NotifyPropertyChanged( nameof( this.HasReconcileWarnings ) );
		}

		#endregion

		#region Properties

		private Project _Owner;

		[JsonIgnore]
		public Project Owner
		{
			get { return _Owner; }
			internal set
			{
				_Owner = value;
				if( this.SourceInformation != null )
				{
					// Each entry's Owner becomes this equipment, not the project; the loop runs on
					// every assignment, a null owner included.
					foreach( SourceInformationBase sI in this.SourceInformation )
					{
						sI.Owner = this;
					}
				}
			}
		}

		public string Name { get; set; }

		public List<SourceInformationBase> SourceInformation { get; set; }

		public ObservableCollection<string> ReconcileWarnings { get; private set; }

		[JsonIgnore]
		public bool HasReconcileWarnings => this.ReconcileWarnings.Any( );

		#endregion

		#region NotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged( string propertyName )
		{
			if( this.PropertyChanged != null )
			{
				this.PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
			}
		}

		/// <summary>
		/// Does nothing here; an override can raise notifications for its own properties.
		/// </summary>
		public virtual void NotifyPropertiesChanged( )
		{
		}

		#endregion

		#region Source information

		[JsonIgnore]
		public IEnumerable<SourceInformationBase> ExcelSourceInformation => this.SourceInformation.Where( x => x.SourceType == SourceType.Excel );

		[JsonIgnore]
		public IEnumerable<SourceInformationBase> RevitSourceInformation => this.SourceInformation.Where( x => x.SourceType == SourceType.Revit );

		[JsonIgnore]
		public bool SourceInfoContainsExcel => this.ExcelSourceInformation.Any( );

		[JsonIgnore]
		public bool SourceInfoContainsRevit => this.RevitSourceInformation.Any( );

		/// <summary>
		/// Returns true at the first Revit entry whose UniqueIds contains the id; Excel entries are
		/// never checked, and with no Revit entries the result is false.
		/// </summary>
		public bool ContainsRevitSourceInfoFor( string sUniqueId )
		{
			foreach( var sI in this.RevitSourceInformation )
			{
				if( sI.UniqueIds.Contains( sUniqueId ) )
				{
					return true;
				}
			}

			return false;
		}

		#endregion
	}
}
