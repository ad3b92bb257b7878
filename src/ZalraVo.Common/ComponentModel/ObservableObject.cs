/*
 * Base class for objects that raise PropertyChanged, either with a property name string or with a
 * lambda such as () => Name, whose member name is read from the expression tree. The event starts
 * with an empty handler, so raising it needs no null check.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Linq.Expressions;

namespace ZalraVo.Common.ComponentModel
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged = (s, a) => { };

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void OnPropertyChanged<TProperty>(Expression<Func<TProperty>> property)
        {
            OnPropertyChanged(GetMemberInfo(property).Name);
        }

        private MemberInfo GetMemberInfo(Expression expression)
        {
            var lambda = (LambdaExpression)expression;

            MemberExpression memberExpression;
            // When the lambda's body is wrapped in a conversion, the member access is its operand;
            // any body that is not a member access makes the cast throw InvalidCastException.
            if (lambda.Body is UnaryExpression)
            {
                var unaryExpression = (UnaryExpression)lambda.Body;
                memberExpression = (MemberExpression)unaryExpression.Operand;
            }
            else
            {
                memberExpression = (MemberExpression)lambda.Body;
            }
            return memberExpression.Member;
        }
    }
}
