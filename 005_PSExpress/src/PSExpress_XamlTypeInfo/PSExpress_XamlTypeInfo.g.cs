namespace PSExpress.PSExpress_XamlTypeInfo
{
    using System;
    using System.Diagnostics;
    using System.Collections.Generic;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Data;
    using Windows.UI.Xaml.Controls;
    using Windows.UI.Xaml.Controls.Primitives;
    using Windows.UI.Xaml.Markup;
    using Windows.UI.Xaml.Navigation;
    using Windows.UI.Xaml.Shapes;
    using Windows.UI.Text;
    using Windows.UI.Xaml.Media;
    using Windows.UI.Xaml.Media.Animation; 
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks","4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    class  XamlTypeInfoProvider 
    {
        public global::Windows.UI.Xaml.Markup.IXamlType GetXamlTypeByType(System.Type type)
        {
            string  standardName;
            global::Windows.UI.Xaml.Markup.IXamlType  xamlType = null;
            if (_xamlTypeToStandardName.TryGetValue(type, out standardName))
            {
                xamlType = GetXamlTypeByName(standardName);
            }
            else
            {
                xamlType = GetXamlTypeByName(type.FullName);
            }

            return xamlType; 
        } 
        
        public global::Windows.UI.Xaml.Markup.IXamlType GetXamlTypeByName(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            global::Windows.UI.Xaml.Markup.IXamlType xamlType;
            if (_xamlTypes.TryGetValue(typeName, out xamlType))
            {
                return xamlType;
            }

            xamlType = CreateXamlType(typeName);
            
            if (xamlType != null)
            {
                _xamlTypes.Add(typeName, xamlType);
            }
            
            return xamlType;
        }

        public global::Windows.UI.Xaml.Markup.IXamlMember GetMemberByLongName(string longMemberName)
        {
            if (string.IsNullOrEmpty(longMemberName))
            {
                return null;
            }

            global::Windows.UI.Xaml.Markup.IXamlMember  xamlMember;
            if (_xamlMembers.TryGetValue(longMemberName, out xamlMember))
            {
                return xamlMember;
            }

            xamlMember = CreateXamlMember(longMemberName);

            if (xamlMember != null)
            {
                _xamlMembers.Add(longMemberName, xamlMember);
            }

            return xamlMember;
        }
        
        Dictionary<string, global::Windows.UI.Xaml.Markup.IXamlType> _xamlTypes = new Dictionary<string, global::Windows.UI.Xaml.Markup.IXamlType>();
        Dictionary<string, global::Windows.UI.Xaml.Markup.IXamlMember> _xamlMembers = new Dictionary<string, global::Windows.UI.Xaml.Markup.IXamlMember>();
        Dictionary<Type, string> _xamlTypeToStandardName = new Dictionary<Type, string>(); 
        
        void AddToMapOfTypeToStandardName(Type t, string str)
        {
            if (!_xamlTypeToStandardName.ContainsKey(t))
            {
                _xamlTypeToStandardName.Add(t, str);
            }
        } 

        object Activate_0_FBDialog() { return new global::PSExpress.Controls.FBDialog(); } 
        
        object Activate_1_FlipViewControl() { return new global::PSExpress.Controls.FlipViewControl(); } 
        
        object Activate_2_MainTileView() { return new global::PSExpress.Controls.MainTileView(); } 
        
        object Activate_3_UIBlockingMsg() { return new global::PSExpress.Controls.UIBlockingMsg(); } 
        
        object Activate_4_OZDialog() { return new global::PSExpress.Controls.OZDialog(); } 
        
        object Activate_6_OzAsset() { return new global::OzComponent.OzAsset(); } 
        
        object Activate_8_SnappedMainTileView() { return new global::PSExpress.Controls.SnappedMainTileView(); } 
        
        object Activate_9_AboutPSExpressPage() { return new global::PSExpress.Pages.AboutPSExpressPage(); } 
        
        object Activate_10_LayoutAwarePage() { return new global::PSExpress.Common.LayoutAwarePage(); } 
        
        object Activate_11_BooleanToVisibilityConverter() { return new global::PSExpress.Common.BooleanToVisibilityConverter(); } 
        
        object Activate_12_EditPage() { return new global::PSExpress.Pages.EditPage(); } 
        
        object Activate_13_VisibilityToCollapsedConverter() { return new global::PSExpress.Common.VisibilityToCollapsedConverter(); } 
        
        object Activate_14_MainPage() { return new global::PSExpress.Pages.MainPage(); } 
        
        object Activate_15_RevelAlbumsPage() { return new global::PSExpress.Pages.RevelAlbumsPage(); } 
        
        object Activate_16_RevelAssetsPage() { return new global::PSExpress.Pages.RevelAssetsPage(); } 
        
        object Activate_17_AdobeIDSettingsPage() { return new global::PSExpress.Pages.AdobeIDSettingsPage(); } 
        
        object Activate_18_DebugSettingsPage() { return new global::PSExpress.Pages.DebugSettingsPage(); } 
        
        object Activate_19_FeedbackPage() { return new global::PSExpress.Pages.FeedbackPage(); } 
        
        object Activate_20_ShareSettingsPage() { return new global::PSExpress.Pages.ShareSettingsPage(); } 
        
        global::Windows.UI.Xaml.Markup.IXamlType CreateXamlType(string typeName)
        {
            XamlSystemBaseType   xamlType = null; 
            XamlUserType userType;
            string typeNameLocal = typeName;
            switch(typeNameLocal)
            {
                case "Windows.UI.Xaml.Controls.UserControl":
                    xamlType = new XamlSystemBaseType("Windows.UI.Xaml.Controls.UserControl", typeof(global::Windows.UI.Xaml.Controls.UserControl));
                    break;
                case "String":
                    xamlType = new XamlSystemBaseType("String", typeof(string));
                    break;
                case "Object":
                    xamlType = new XamlSystemBaseType("Object", typeof(object));
                    break;
                case "Windows.UI.Xaml.Controls.Page":
                    xamlType = new XamlSystemBaseType("Windows.UI.Xaml.Controls.Page", typeof(global::Windows.UI.Xaml.Controls.Page));
                    break;
                case "PSExpress.Controls.FBDialog":
                    userType = new XamlUserType(this, "PSExpress.Controls.FBDialog", typeof(global::PSExpress.Controls.FBDialog), GetXamlTypeByName("Windows.UI.Xaml.Controls.UserControl"));
                    userType.Activator = new Activator(Activate_0_FBDialog);
                    xamlType = userType;
                    break;
                case "PSExpress.Controls.FlipViewControl":
                    userType = new XamlUserType(this, "PSExpress.Controls.FlipViewControl", typeof(global::PSExpress.Controls.FlipViewControl), GetXamlTypeByName("Windows.UI.Xaml.Controls.UserControl"));
                    userType.Activator = new Activator(Activate_1_FlipViewControl);
                    xamlType = userType;
                    break;
                case "PSExpress.Controls.MainTileView":
                    userType = new XamlUserType(this, "PSExpress.Controls.MainTileView", typeof(global::PSExpress.Controls.MainTileView), GetXamlTypeByName("Windows.UI.Xaml.Controls.UserControl"));
                    userType.Activator = new Activator(Activate_2_MainTileView);
                    userType.AddMemberName("TileTitle");
                    AddToMapOfTypeToStandardName(typeof(string), "String");
                    userType.AddMemberName("TileIconImagePath");
                    AddToMapOfTypeToStandardName(typeof(string), "String");
                    xamlType = userType;
                    break;
                case "PSExpress.Controls.UIBlockingMsg":
                    userType = new XamlUserType(this, "PSExpress.Controls.UIBlockingMsg", typeof(global::PSExpress.Controls.UIBlockingMsg), GetXamlTypeByName("Windows.UI.Xaml.Controls.UserControl"));
                    userType.Activator = new Activator(Activate_3_UIBlockingMsg);
                    xamlType = userType;
                    break;
                case "PSExpress.Controls.OZDialog":
                    userType = new XamlUserType(this, "PSExpress.Controls.OZDialog", typeof(global::PSExpress.Controls.OZDialog), GetXamlTypeByName("Windows.UI.Xaml.Controls.UserControl"));
                    userType.Activator = new Activator(Activate_4_OZDialog);
                    xamlType = userType;
                    break;
                case "PSExpress.Controls.RevelAsset":
                    userType = new XamlUserType(this, "PSExpress.Controls.RevelAsset", typeof(global::PSExpress.Controls.RevelAsset), GetXamlTypeByName("Windows.UI.Xaml.Controls.UserControl"));
                    userType.AddMemberName("AssetInfo");
                    userType.AddMemberName("SelectedAssetFile");
                    xamlType = userType;
                    break;
                case "OzComponent.OzAsset":
                    userType = new XamlUserType(this, "OzComponent.OzAsset", typeof(global::OzComponent.OzAsset), GetXamlTypeByName("Object"));
                    userType.Activator = new Activator(Activate_6_OzAsset);
                    xamlType = userType;
                    break;
                case "Windows.Storage.StorageFile":
                    userType = new XamlUserType(this, "Windows.Storage.StorageFile", typeof(global::Windows.Storage.StorageFile), GetXamlTypeByName("Object"));
                    xamlType = userType;
                    break;
                case "PSExpress.Controls.SnappedMainTileView":
                    userType = new XamlUserType(this, "PSExpress.Controls.SnappedMainTileView", typeof(global::PSExpress.Controls.SnappedMainTileView), GetXamlTypeByName("Windows.UI.Xaml.Controls.UserControl"));
                    userType.Activator = new Activator(Activate_8_SnappedMainTileView);
                    userType.AddMemberName("TileTitle");
                    AddToMapOfTypeToStandardName(typeof(string), "String");
                    userType.AddMemberName("TileIconImagePath");
                    AddToMapOfTypeToStandardName(typeof(string), "String");
                    xamlType = userType;
                    break;
                case "PSExpress.Pages.AboutPSExpressPage":
                    userType = new XamlUserType(this, "PSExpress.Pages.AboutPSExpressPage", typeof(global::PSExpress.Pages.AboutPSExpressPage), GetXamlTypeByName("Windows.UI.Xaml.Controls.UserControl"));
                    userType.Activator = new Activator(Activate_9_AboutPSExpressPage);
                    xamlType = userType;
                    break;
                case "PSExpress.Common.LayoutAwarePage":
                    userType = new XamlUserType(this, "PSExpress.Common.LayoutAwarePage", typeof(global::PSExpress.Common.LayoutAwarePage), GetXamlTypeByName("Windows.UI.Xaml.Controls.Page"));
                    userType.Activator = new Activator(Activate_10_LayoutAwarePage);
                    xamlType = userType;
                    break;
                case "PSExpress.Common.BooleanToVisibilityConverter":
                    userType = new XamlUserType(this, "PSExpress.Common.BooleanToVisibilityConverter", typeof(global::PSExpress.Common.BooleanToVisibilityConverter), GetXamlTypeByName("Object"));
                    userType.Activator = new Activator(Activate_11_BooleanToVisibilityConverter);
                    xamlType = userType;
                    break;
                case "PSExpress.Pages.EditPage":
                    userType = new XamlUserType(this, "PSExpress.Pages.EditPage", typeof(global::PSExpress.Pages.EditPage), GetXamlTypeByName("PSExpress.Common.LayoutAwarePage"));
                    userType.Activator = new Activator(Activate_12_EditPage);
                    xamlType = userType;
                    break;
                case "PSExpress.Common.VisibilityToCollapsedConverter":
                    userType = new XamlUserType(this, "PSExpress.Common.VisibilityToCollapsedConverter", typeof(global::PSExpress.Common.VisibilityToCollapsedConverter), GetXamlTypeByName("Object"));
                    userType.Activator = new Activator(Activate_13_VisibilityToCollapsedConverter);
                    xamlType = userType;
                    break;
                case "PSExpress.Pages.MainPage":
                    userType = new XamlUserType(this, "PSExpress.Pages.MainPage", typeof(global::PSExpress.Pages.MainPage), GetXamlTypeByName("Windows.UI.Xaml.Controls.Page"));
                    userType.Activator = new Activator(Activate_14_MainPage);
                    xamlType = userType;
                    break;
                case "PSExpress.Pages.RevelAlbumsPage":
                    userType = new XamlUserType(this, "PSExpress.Pages.RevelAlbumsPage", typeof(global::PSExpress.Pages.RevelAlbumsPage), GetXamlTypeByName("PSExpress.Common.LayoutAwarePage"));
                    userType.Activator = new Activator(Activate_15_RevelAlbumsPage);
                    xamlType = userType;
                    break;
                case "PSExpress.Pages.RevelAssetsPage":
                    userType = new XamlUserType(this, "PSExpress.Pages.RevelAssetsPage", typeof(global::PSExpress.Pages.RevelAssetsPage), GetXamlTypeByName("PSExpress.Common.LayoutAwarePage"));
                    userType.Activator = new Activator(Activate_16_RevelAssetsPage);
                    xamlType = userType;
                    break;
                case "PSExpress.Pages.AdobeIDSettingsPage":
                    userType = new XamlUserType(this, "PSExpress.Pages.AdobeIDSettingsPage", typeof(global::PSExpress.Pages.AdobeIDSettingsPage), GetXamlTypeByName("Windows.UI.Xaml.Controls.UserControl"));
                    userType.Activator = new Activator(Activate_17_AdobeIDSettingsPage);
                    xamlType = userType;
                    break;
                case "PSExpress.Pages.DebugSettingsPage":
                    userType = new XamlUserType(this, "PSExpress.Pages.DebugSettingsPage", typeof(global::PSExpress.Pages.DebugSettingsPage), GetXamlTypeByName("Windows.UI.Xaml.Controls.UserControl"));
                    userType.Activator = new Activator(Activate_18_DebugSettingsPage);
                    xamlType = userType;
                    break;
                case "PSExpress.Pages.FeedbackPage":
                    userType = new XamlUserType(this, "PSExpress.Pages.FeedbackPage", typeof(global::PSExpress.Pages.FeedbackPage), GetXamlTypeByName("Windows.UI.Xaml.Controls.UserControl"));
                    userType.Activator = new Activator(Activate_19_FeedbackPage);
                    xamlType = userType;
                    break;
                case "PSExpress.Pages.ShareSettingsPage":
                    userType = new XamlUserType(this, "PSExpress.Pages.ShareSettingsPage", typeof(global::PSExpress.Pages.ShareSettingsPage), GetXamlTypeByName("Windows.UI.Xaml.Controls.UserControl"));
                    userType.Activator = new Activator(Activate_20_ShareSettingsPage);
                    xamlType = userType;
                    break;
            }
            return xamlType; 
        }
        

        object get_0_MainTileView_TileTitle(object instance)
        {
            global::PSExpress.Controls.MainTileView that = (global::PSExpress.Controls.MainTileView)instance;
            return that.TileTitle;
        }

        void set_0_MainTileView_TileTitle(object instance, object Value)
        {
            global::PSExpress.Controls.MainTileView that = (global::PSExpress.Controls.MainTileView)instance;
            that.TileTitle = (global::System.String) Value;
        }

        object get_1_MainTileView_TileIconImagePath(object instance)
        {
            global::PSExpress.Controls.MainTileView that = (global::PSExpress.Controls.MainTileView)instance;
            return that.TileIconImagePath;
        }

        void set_1_MainTileView_TileIconImagePath(object instance, object Value)
        {
            global::PSExpress.Controls.MainTileView that = (global::PSExpress.Controls.MainTileView)instance;
            that.TileIconImagePath = (global::System.String) Value;
        }

        object get_2_RevelAsset_AssetInfo(object instance)
        {
            global::PSExpress.Controls.RevelAsset that = (global::PSExpress.Controls.RevelAsset)instance;
            return that.AssetInfo;
        }

        void set_2_RevelAsset_AssetInfo(object instance, object Value)
        {
            global::PSExpress.Controls.RevelAsset that = (global::PSExpress.Controls.RevelAsset)instance;
            that.AssetInfo = (global::OzComponent.OzAsset) Value;
        }

        object get_3_RevelAsset_SelectedAssetFile(object instance)
        {
            global::PSExpress.Controls.RevelAsset that = (global::PSExpress.Controls.RevelAsset)instance;
            return that.SelectedAssetFile;
        }

        void set_3_RevelAsset_SelectedAssetFile(object instance, object Value)
        {
            global::PSExpress.Controls.RevelAsset that = (global::PSExpress.Controls.RevelAsset)instance;
            that.SelectedAssetFile = (global::Windows.Storage.StorageFile) Value;
        }

        object get_4_SnappedMainTileView_TileTitle(object instance)
        {
            global::PSExpress.Controls.SnappedMainTileView that = (global::PSExpress.Controls.SnappedMainTileView)instance;
            return that.TileTitle;
        }

        void set_4_SnappedMainTileView_TileTitle(object instance, object Value)
        {
            global::PSExpress.Controls.SnappedMainTileView that = (global::PSExpress.Controls.SnappedMainTileView)instance;
            that.TileTitle = (global::System.String) Value;
        }

        object get_5_SnappedMainTileView_TileIconImagePath(object instance)
        {
            global::PSExpress.Controls.SnappedMainTileView that = (global::PSExpress.Controls.SnappedMainTileView)instance;
            return that.TileIconImagePath;
        }

        void set_5_SnappedMainTileView_TileIconImagePath(object instance, object Value)
        {
            global::PSExpress.Controls.SnappedMainTileView that = (global::PSExpress.Controls.SnappedMainTileView)instance;
            that.TileIconImagePath = (global::System.String) Value;
        }
        
        global::Windows.UI.Xaml.Markup.IXamlMember CreateXamlMember(string longMemberName)
        {
            XamlMember xamlMember = null;
            XamlUserType userType;
            switch(longMemberName)
            {
                case "PSExpress.Controls.MainTileView.TileTitle":
                    userType = (PSExpress.PSExpress_XamlTypeInfo.XamlUserType)GetXamlTypeByName("PSExpress.Controls.MainTileView");
                    xamlMember = new XamlMember(this, "TileTitle", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_0_MainTileView_TileTitle;
                    xamlMember.Setter = set_0_MainTileView_TileTitle;
                    break;
                case "PSExpress.Controls.MainTileView.TileIconImagePath":
                    userType = (PSExpress.PSExpress_XamlTypeInfo.XamlUserType)GetXamlTypeByName("PSExpress.Controls.MainTileView");
                    xamlMember = new XamlMember(this, "TileIconImagePath", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_1_MainTileView_TileIconImagePath;
                    xamlMember.Setter = set_1_MainTileView_TileIconImagePath;
                    break;
                case "PSExpress.Controls.RevelAsset.AssetInfo":
                    userType = (PSExpress.PSExpress_XamlTypeInfo.XamlUserType)GetXamlTypeByName("PSExpress.Controls.RevelAsset");
                    xamlMember = new XamlMember(this, "AssetInfo", "OzComponent.OzAsset");
                    xamlMember.Getter = get_2_RevelAsset_AssetInfo;
                    xamlMember.Setter = set_2_RevelAsset_AssetInfo;
                    break;
                case "PSExpress.Controls.RevelAsset.SelectedAssetFile":
                    userType = (PSExpress.PSExpress_XamlTypeInfo.XamlUserType)GetXamlTypeByName("PSExpress.Controls.RevelAsset");
                    xamlMember = new XamlMember(this, "SelectedAssetFile", "Windows.Storage.StorageFile");
                    xamlMember.Getter = get_3_RevelAsset_SelectedAssetFile;
                    xamlMember.Setter = set_3_RevelAsset_SelectedAssetFile;
                    break;
                case "PSExpress.Controls.SnappedMainTileView.TileTitle":
                    userType = (PSExpress.PSExpress_XamlTypeInfo.XamlUserType)GetXamlTypeByName("PSExpress.Controls.SnappedMainTileView");
                    xamlMember = new XamlMember(this, "TileTitle", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_4_SnappedMainTileView_TileTitle;
                    xamlMember.Setter = set_4_SnappedMainTileView_TileTitle;
                    break;
                case "PSExpress.Controls.SnappedMainTileView.TileIconImagePath":
                    userType = (PSExpress.PSExpress_XamlTypeInfo.XamlUserType)GetXamlTypeByName("PSExpress.Controls.SnappedMainTileView");
                    xamlMember = new XamlMember(this, "TileIconImagePath", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_5_SnappedMainTileView_TileIconImagePath;
                    xamlMember.Setter = set_5_SnappedMainTileView_TileIconImagePath;
                    break;
            }
            return xamlMember; 
        }
    }


    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks","4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    class     XamlSystemBaseType : global::Windows.UI.Xaml.Markup.IXamlType  
    {
        string _fullName;
        Type _underlyingType;

        public XamlSystemBaseType(string fullName, Type underlyingType)
        {
            _fullName = fullName;
            _underlyingType = underlyingType;
        }

        public string FullName { get { return _fullName; } }

        public Type UnderlyingType
        {
            get
            {
                return _underlyingType;
            }
        }

        virtual public global::Windows.UI.Xaml.Markup.IXamlType BaseType
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        virtual public global::Windows.UI.Xaml.Markup.IXamlMember ContentProperty
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        virtual public global::Windows.UI.Xaml.Markup.IXamlMember GetMember(string name)
        {
            throw new NotImplementedException();
        }

        virtual public bool IsArray
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        virtual public bool IsCollection
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        virtual public bool IsConstructible
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        virtual public bool IsDictionary
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        virtual public bool IsMarkupExtension
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        virtual public bool IsBindable
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        virtual public global::Windows.UI.Xaml.Markup.IXamlType ItemType
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        virtual public global::Windows.UI.Xaml.Markup.IXamlType KeyType
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        virtual public object ActivateInstance()
        {
            throw new NotImplementedException();
        }

        virtual public void AddToMap(object instance, object key, object item)
        {
            throw new NotImplementedException();
        }

        virtual public void AddToVector(object instance, object item)
        {
            throw new NotImplementedException();
        }

        virtual public void RunInitializer()
        {
            throw new NotImplementedException();
        }

        virtual public object CreateFromString(string input)
        {
            throw new NotImplementedException();
        }
    }
    
    internal delegate object Activator();

    internal delegate void AddToCollection(object instance, object item);

    internal delegate void AddToDictionary(object instance, object key, object item);

    internal delegate object Getter(object instance);

    internal delegate void Setter(object instance, object value);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks","4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    class      XamlUserType : XamlSystemBaseType
    {
        XamlTypeInfoProvider _provider;
        IXamlType _baseType;
        bool _isArray;
        bool _isMarkupExtension;
        bool _isBindable;
        string _contentPropertyName;
        string _itemTypeName;
        string _keyTypeName;
        Dictionary<string, string> _memberNames;
        Dictionary<string, object> _enumValues;

        public XamlUserType(XamlTypeInfoProvider provider, string fullName, Type fullType, IXamlType baseType) : 
                base(fullName, fullType)
        {
            _provider = provider;
            _baseType = baseType;
        }

        override public IXamlType BaseType
        {
            get
            {
                return _baseType;
            }
        }

        override public bool IsArray
        {
            get
            {
                return _isArray;
            }
        }

        override public bool IsCollection
        {
            get
            {
                return CollectionAdd != null;
            }
        }

        override public bool IsConstructible
        {
            get
            {
                return Activator != null;
            }
        }

        override public bool IsDictionary
        {
            get
            {
                return DictionaryAdd != null;
            }
        }

        override public bool IsMarkupExtension
        {
            get
            {
                return _isMarkupExtension;
            }
        }

        override public bool IsBindable
        {
            get
            {
                return _isBindable;
            }
        }

        override public IXamlMember ContentProperty
        {
            get
            {
                return _provider.GetMemberByLongName(_contentPropertyName);
            }
        }

        override public IXamlType ItemType
        {
            get
            {
                return _provider.GetXamlTypeByName(_itemTypeName);
            }
        }

        override public IXamlType KeyType
        {
            get
            {
                return _provider.GetXamlTypeByName(_keyTypeName);
            }
        }

        override public IXamlMember GetMember(string name)
        {
            if (_memberNames == null)
            {
                return null;
            }
            string value;
            if (_memberNames.TryGetValue(name, out value))
            {
                return _provider.GetMemberByLongName(value);
            }
            return null;
        }

        override public object ActivateInstance()
        {
 
            return Activator();
        }

        override public void AddToMap(object instance, object key, object item)
        {
            DictionaryAdd(instance, key, item);
        }

        override public void AddToVector(object instance, object item)
        {
            CollectionAdd(instance, item);
        }

        override public void RunInitializer()
        {
             System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(UnderlyingType.TypeHandle);
        }

        override public object CreateFromString(string input)
        {
            if (_enumValues != null)
            {
                int value = 0;
                
                char[] delimiters = new char[] { ',' };
                string[] tokens = input.Split(delimiters);
                foreach (var token in tokens)
                {
                    object tokenValue;
                    int tokenIntValue = 0;
                    try
                    {
                        if (_enumValues.TryGetValue(token.Trim(), out tokenValue))
                        {
                            tokenIntValue = Convert.ToInt32(tokenValue); 
                        }
                        else
                        {
                            try
                            {
                                tokenIntValue = Convert.ToInt32(token.Trim());
                            }
                            catch (FormatException)
                            {
                                foreach (var key in _enumValues.Keys)
                                {
                                    if (string.Compare(token.Trim(), key, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        if (_enumValues.TryGetValue(key.Trim(), out tokenValue))
                                        {
                                            tokenIntValue = Convert.ToInt32(tokenValue);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        value |= tokenIntValue;
                    }
                    catch (FormatException)
                    {
                        throw new ArgumentException(input, FullName);
                    }
                }
                return value;
            }
            throw new ArgumentException(input, FullName);
        }
        
        public Activator Activator
        {
            get; set;
        }
        public AddToCollection CollectionAdd
        {
            get; set;
        }
        public AddToDictionary DictionaryAdd
        {
            get; set;
        }
   
        public void SetContentPropertyName(string contentPropertyName)
        {
            _contentPropertyName = contentPropertyName;
        }

        public void SetIsArray()
        {
            _isArray = true;
        }

        public void SetIsMarkupExtension()
        {
            _isMarkupExtension = true;
        }

        public void SetIsBindable()
        {
            _isBindable = true;
        }

        public void SetItemTypeName(string itemTypeName)
        {
            _itemTypeName = itemTypeName;
        }

        public void SetKeyTypeName(string keyTypeName)
        {
            _keyTypeName = keyTypeName;
        }

        public void AddMemberName(string shortName) 
        {
            if (_memberNames == null)
            {
                _memberNames = new Dictionary<string, string>();
            }
            _memberNames.Add(shortName, FullName + "." + shortName);
        }

        public void AddEnumValue(string name, object value)
        {
            if (_enumValues == null)
            {
                _enumValues = new Dictionary<string, object>();
            }
            _enumValues.Add(name, value);
        }
    }
}
